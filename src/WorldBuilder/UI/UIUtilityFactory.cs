/*
 * Creates spacer and separator elements for flex layouts; each is added to the parent when one is
 * given and is returned either way.
 */
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIUtilityFactory
    {
        // ================================================================
        // STYLE CLASS CONSTANTS
        // ================================================================
        private const string SEPERATOR_HORIZONTAL_STYLE_NAME = "seperator_horizontal";
        private const string SEPERATOR_VERTICAL_STYLE_NAME = "seperator_vertical";

        // ================================================================
        // UTILITY FACTORY METHODS
        // ================================================================
        public VisualElement CreateSpaceHorizontal(VisualElement parent, float width = 0)
        {
            VisualElement space = new VisualElement();
            space.name = "Space";

            // A positive width gives a fixed spacer that does not grow, e.g. width 8 yields an
            // 8-pixel gap. Zero or a negative width gives flexGrow 1 instead, so the spacer takes
            // the remaining space and pushes later siblings to the far end of a row.
            if (width > 0)
            {
                space.style.width = width;
                space.style.flexGrow = 0;
            }
            else
            {
                space.style.flexGrow = 1;
            }

            parent?.Add(space);

            return space;
        }

        public VisualElement CreateSpaceVertical(VisualElement parent, float height = 0)
        {
            VisualElement space = new VisualElement();
            space.name = "Space";

            // Same rule applied to height, for column layouts.
            if (height > 0)
            {
                space.style.height = height;
                space.style.flexGrow = 0;
            }
            else
            {
                space.style.flexGrow = 1;
            }

            parent?.Add(space);

            return space;
        }

        public VisualElement CreateSeperatorHorizontal(VisualElement parent)
        {
            VisualElement space = new VisualElement();
            space.name = "Seperator";
            // The code gives the separator no size; its look is set only through the USS class.
            space.AddToClassList(SEPERATOR_HORIZONTAL_STYLE_NAME);
            parent?.Add(space);

            return space;
        }

        public VisualElement CreateSeperatorVertical(VisualElement parent)
        {
            VisualElement space = new VisualElement();
            space.name = "Seperator";
            space.AddToClassList(SEPERATOR_VERTICAL_STYLE_NAME);
            parent?.Add(space);

            return space;
        }
    }
}
