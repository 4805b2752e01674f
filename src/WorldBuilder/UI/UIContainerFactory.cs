/*
 * Builds plain VisualElement containers for layout. CreateContainer makes a new element, gives it
 * a name and a tooltip, attaches it under the given parent when one is supplied, and then adds USS
 * classes. Every container gets the standard class. Each ContainerStyles flag present in the
 * styles argument then adds one more class. The flags are checked independently, so any mix of
 * centering, horizontal, padding, margin and border flags can be applied at once. IsStyle is the
 * shared bit test behind every check, and the factory keeps no state, so one instance can serve
 * any number of calls.
 */
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIContainerFactory
    {
        /// <summary>
        /// USS class names applied by CreateContainer; layout and look come from stylesheet rules
        /// matching these exact strings, so renaming one here changes which rule applies to the
        /// container.
        /// </summary>
        private const string STANDARD_CONTAINER_STYLE_NAME = "container-standard";
        private const string CENTERED_CONTAINER_STYLE_NAME = "container-centered";
        private const string CENTERED_BOTH_AXES_CONTAINER_STYLE_NAME = "container-centered-both-axes";
        private const string HORIZONTAL_CONTAINER_STYLE_NAME = "container-horizontal";

        private const string TOP_PADDING_CONTAINER_STYLE_NAME = "container-padding-top";
        private const string RIGHT_PADDING_CONTAINER_STYLE_NAME = "container-padding-right";
        private const string BOTTOM_PADDING_CONTAINER_STYLE_NAME = "container-padding-bottom";
        private const string LEFT_PADDING_CONTAINER_STYLE_NAME = "container-padding-left";

        private const string TOP_MARGIN_CONTAINER_STYLE_NAME = "container-margin-top";
        private const string RIGHT_MARGIN_CONTAINER_STYLE_NAME = "container-margin-right";
        private const string BOTTOM_MARGIN_CONTAINER_STYLE_NAME = "container-margin-bottom";
        private const string LEFT_MARGIN_CONTAINER_STYLE_NAME = "container-margin-left";

        private const string TOP_BORDER_CONTAINER_STYLE_NAME = "container-border-top";
        private const string RIGHT_BORDER_CONTAINER_STYLE_NAME = "container-border-right";
        private const string BOTTOM_BORDER_CONTAINER_STYLE_NAME = "container-border-bottom";
        private const string LEFT_BORDER_CONTAINER_STYLE_NAME = "container-border-left";

        /// <summary>
        /// A Lightweight container to organize layout and styling functionality for UI elements.
        /// </summary>
        /// <param name="parent">The VisualElement that the container will be added under</param>
        /// <param name="styles">Styles to apply to the container</param>
        /// <param name="name">Object name for the container</param>
        /// <param name="tooltip">Tooltip for the container</param>
        public VisualElement CreateContainer(VisualElement parent, ContainerStyles styles = ContainerStyles.None, string name = "", string tooltip = "")
        {
            VisualElement container = new VisualElement();
            container.name = name;
            container.tooltip = tooltip;

            // With a null parent the container is still created and returned, but it is left
            // detached, so the caller must add it to the tree for it to show.
            parent?.Add(container);
            // The standard class goes on every container before any optional one, so with styles
            // left as None this is the only class it gets.
            container.AddToClassList(STANDARD_CONTAINER_STYLE_NAME);

            // Each flag is tested on its own rather than in an else chain, so Centered and
            // CenteredBothAxes can both be set; how the two resulting classes interact is decided
            // by the stylesheet.
            if (IsStyle(ContainerStyles.Centered, styles))
            {
                container.AddToClassList(CENTERED_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(ContainerStyles.CenteredBothAxes, styles))
            {
                container.AddToClassList(CENTERED_BOTH_AXES_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(ContainerStyles.Horizontal, styles))
            {
                container.AddToClassList(HORIZONTAL_CONTAINER_STYLE_NAME);
            }


            if (IsStyle(ContainerStyles.PaddingTop, styles))
            {
                container.AddToClassList(TOP_PADDING_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(ContainerStyles.PaddingRight, styles))
            {
                container.AddToClassList(RIGHT_PADDING_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(ContainerStyles.PaddingBottom, styles))
            {
                container.AddToClassList(BOTTOM_PADDING_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(ContainerStyles.PaddingLeft, styles))
            {
                container.AddToClassList(LEFT_PADDING_CONTAINER_STYLE_NAME);
            }


            if (IsStyle(ContainerStyles.MarginTop, styles))
            {
                container.AddToClassList(TOP_MARGIN_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(ContainerStyles.MarginRight, styles))
            {
                container.AddToClassList(RIGHT_MARGIN_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(ContainerStyles.MarginBottom, styles))
            {
                container.AddToClassList(BOTTOM_MARGIN_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(ContainerStyles.MarginLeft, styles))
            {
                container.AddToClassList(LEFT_MARGIN_CONTAINER_STYLE_NAME);
            }


            if (IsStyle(ContainerStyles.BorderTop, styles))
            {
                container.AddToClassList(TOP_BORDER_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(ContainerStyles.BorderRight, styles))
            {
                container.AddToClassList(RIGHT_BORDER_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(ContainerStyles.BorderBottom, styles))
            {
                container.AddToClassList(BOTTOM_BORDER_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(ContainerStyles.BorderLeft, styles))
            {
                container.AddToClassList(LEFT_BORDER_CONTAINER_STYLE_NAME);
            }

            return container;
        }

        private bool IsStyle(ContainerStyles checkStyle, ContainerStyles styles)
        {
            return (styles & checkStyle) != ContainerStyles.None;
        }
    }
}
