/*
 * Returns a new UIContextMenu, built around a fresh UIContextMenuManager for the given root, as
 * IUIContextMenu.
 */
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIContextMenuFactory
    {
        public IUIContextMenu CreateContextMenu(VisualElement root)
        {
            UIContextMenu contextMenu = new UIContextMenu(new UIContextMenuManager(root));
            return contextMenu;
        }
    }
}
