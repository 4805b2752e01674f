using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A menu of labelled actions, opened at a position through its <see cref="UIContextMenuManager"/>.
    /// </summary>
    public class UIContextMenu : IUIContextMenu
    {
        private readonly UIContextMenuManager m_Manager;
        private readonly DropdownMenu m_Menu = new DropdownMenu();

        public UIContextMenu(UIContextMenuManager manager)
        {
            m_Manager = manager;
        }

        public void AddMenuItem(string label, Action action)
        {
            // The menu's own callback argument is ignored. A null action still adds an item that
            // can be clicked and does nothing.
            m_Menu.AppendAction(label, _ => action?.Invoke());
        }

        public void Open(Vector2 position)
        {
            m_Manager.Open(m_Menu, position);
        }
    }
}
