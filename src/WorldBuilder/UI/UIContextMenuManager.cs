/*
 * Shows a context menu built from plain UI elements. Open first closes any menu still showing,
 * then places a blocking layer over the whole root with a button list at the given position; Close
 * removes that layer. Because the layer is kept in one field, at most one menu is open at a time.
 * Visible actions from the DropdownMenu become buttons, disabled ones are greyed out, and any
 * other item becomes a separator.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Shows the items of a <see cref="DropdownMenu"/> as a list of buttons over the root element; choosing an item,
    /// clicking beside the list or pressing Escape closes it.
    /// </summary>
    public class UIContextMenuManager
    {
        private const string BLOCKING_LAYER_STYLE_NAME = "context-menu-blocking-layer";
        private const string MENU_STYLE_NAME = "context-menu";
        private const string ITEM_STYLE_NAME = "context-menu-item";
        private const string SEPARATOR_STYLE_NAME = "context-menu-separator";

        private readonly VisualElement m_Root;
        private VisualElement m_BlockingLayer;

        public UIContextMenuManager(VisualElement root)
        {
            m_Root = root;
        }

        /// <summary> Opens the menu below the given rectangle (e.g. the world bound of the button that opens it). </summary>
        public void Open(DropdownMenu menu, Rect rect)
        {
            // The list's top-left corner goes to the rectangle's bottom-left corner: a rect
            // spanning x 10..110 and y 20..40 gives (10, 40).
            Open(menu, new Vector2(rect.xMin, rect.yMax));
        }

        public void Open(DropdownMenu menu, Vector2 position)
        {
            // Closing first means a second Open replaces the previous menu instead of stacking
            // layers.
            Close();

            m_BlockingLayer = new VisualElement { name = "ContextMenuBlockingLayer" };
            m_BlockingLayer.AddToClassList(BLOCKING_LAYER_STYLE_NAME);
            // Stretched over the whole root, so any click outside the list lands on the layer.
            m_BlockingLayer.style.position = Position.Absolute;
            m_BlockingLayer.style.left = 0;
            m_BlockingLayer.style.top = 0;
            m_BlockingLayer.style.right = 0;
            m_BlockingLayer.style.bottom = 0;
            m_BlockingLayer.RegisterCallback<MouseDownEvent>(evt =>
            {
                // Clicks on the list or its buttons carry another target, so only a click on the
                // bare layer closes the menu.
                if (evt.target == m_BlockingLayer)
                {
                    Close();
                }
            });
            // Key events reach the layer only when focus is inside it, so Escape closes the menu
            // only in that case.
            m_BlockingLayer.RegisterCallback<KeyDownEvent>(evt =>
            {
                if (evt.keyCode == KeyCode.Escape)
                {
                    Close();
                }
            });

            VisualElement list = new VisualElement { name = "ContextMenu" };
            list.AddToClassList(MENU_STYLE_NAME);
            list.style.position = Position.Absolute;
            // The position is in world space; it is converted to the root's local space because
            // the list is placed absolutely inside the layer, which covers the root.
            Vector2 localPosition = m_Root.WorldToLocal(position);
            list.style.left = localPosition.x;
            list.style.top = localPosition.y;
            m_BlockingLayer.Add(list);

            foreach (DropdownMenuItem item in menu.MenuItems())
            {
                if (item is DropdownMenuAction action)
                {
                    // Hidden actions get no button at all, while disabled ones still appear.
                    if ((action.status & DropdownMenuAction.Status.Hidden) != 0)
                    {
                        continue;
                    }
                    Button button = new Button { name = action.name, text = action.name };
                    button.AddToClassList(ITEM_STYLE_NAME);
                    button.SetEnabled((action.status & DropdownMenuAction.Status.Disabled) == 0);
                    button.clicked += () =>
                    {
                        // Close runs before the action, so an action that opens another menu does
                        // not have that menu removed right afterwards.
                        Close();
                        action.Execute();
                    };
                    list.Add(button);
                }
                else
                {
                    VisualElement separator = new VisualElement();
                    separator.AddToClassList(SEPARATOR_STYLE_NAME);
                    list.Add(separator);
                }
            }

            m_Root.Add(m_BlockingLayer);
            // BringToFront keeps the layer above any siblings that were added to the root earlier.
            m_BlockingLayer.BringToFront();
        }

        public void Close()
        {
            m_BlockingLayer?.RemoveFromHierarchy();
            // Clearing the field makes a second Close, or one with no menu open, harmless.
            m_BlockingLayer = null;
        }
    }
}
