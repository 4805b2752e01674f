/*
 * Turns a UI Toolkit button into a dropdown trigger: clicking the button opens a DropdownMenu
 * through a UIContextMenuManager built on the button's top-level ancestor. Items can be appended
 * straight to the menu. Alternatively, a list handed to AddMenuItemsList is replayed into the menu
 * on every click, clearing the menu first, so once such a list is set it replaces any directly
 * appended items. The menu opens at the button's world bounds until SetOpeningPosition fixes a
 * point instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIDropdownMenu : IUIDropdownMenu
    {
        /// <summary>
        /// Owned by the caller; it is used both as the click source and, by default, as the anchor
        /// rectangle for opening the menu.
        /// </summary>
        Button m_Button = default;
        UIContextMenuManager m_Dropdown = default;
        DropdownMenu m_DropdownMenu = default;
        /// <summary>
        /// Stored by reference, so edits the caller makes to the list after handing it over show up
        /// on the next click.
        /// </summary>
        List<DropdownItem> m_MenuItems = default;

        bool m_UseCustomOpeningPosition = false;
        Vector2 m_OpeningPosition = Vector2.zero;

        public Button Button => m_Button;

        public UIDropdownMenu(Button button)
        {
            m_Button = button;

            // The button must already be attached to a panel here, since its panel's visual tree
            // is read at construction.
            VisualElement root = button.panel.visualTree;
            VisualElement temp = button;
            // Climbs to the ancestor just below the panel root, or stops at the button itself when
            // its parent is the root.
            while (temp.parent != null && temp.parent != root)
            {
                temp = temp.parent;
            }
            m_Dropdown = new UIContextMenuManager(temp);

            m_DropdownMenu = new();

            m_Button.clickable.clicked += () =>
            {
                if (m_MenuItems != null)
                {
                    // The stored list is rebuilt into the menu on each click with clearing on, so
                    // the menu never accumulates duplicates across clicks.
                    AddMenuItems(m_MenuItems, true);
                }

                if (m_UseCustomOpeningPosition == false)
                {
                    m_Dropdown.Open(m_DropdownMenu, m_Button.worldBound);
                }
                else
                {
                    m_Dropdown.Open(m_DropdownMenu, m_OpeningPosition);
                }
            };
        }

        public void AddSeparator(string subMenuPath = null)
        {
            m_DropdownMenu.AppendSeparator(subMenuPath);
        }

        /// <summary>
        /// A null action always yields a disabled entry and a warning, whatever isActive says.
        /// </summary>
        public void AddMenuItem(string menuName, System.Action<DropdownMenuAction> action, bool isActive = true)
        {
            if (action != null)
            {
                m_DropdownMenu.AppendAction(menuName, action, isActive ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled);
            }
            else
            {
                m_DropdownMenu.AppendAction(menuName, action, DropdownMenuAction.Status.Disabled);

                Debug.LogWarning($"Dropdown Menu ({m_Button.name}): Add Menu Item with name \"{menuName}\" has no action!");
            }
        }

        /// <summary>
        /// Only stores the list; the menu is filled from it when the button is next clicked.
        /// </summary>
        public void AddMenuItemsList(List<DropdownItem> menuItems)
        {
            m_MenuItems = menuItems;
        }

        /// <summary>
        /// Separators use MenuName as their sub-menu path, and items with a null callback are still
        /// appended with their own Status, only logging a warning.
        /// </summary>
        public void AddMenuItems(List<DropdownItem> menuItems, bool clearMenu = true)
        {
            if (clearMenu)
            {
                m_DropdownMenu.ClearItems();
            }

            foreach (DropdownItem menuItem in menuItems)
            {
                if (menuItem.IsSeperator)
                {
                    m_DropdownMenu.AppendSeparator(menuItem.MenuName);
                }
                else
                {
                    m_DropdownMenu.AppendAction(menuItem.MenuName, menuItem.Callback, menuItem.Status);

                    if (menuItem.Callback == null)
                    {
                        Debug.LogWarning($"Dropdown Menu ({m_Button.name}): Add Menu Item with name \"{menuItem.MenuName}\" has no action!");
                    }
                }
            }
        }

        public void SetLabelText(string labelText)
        {
            m_Button.text = labelText;
        }

        /// <summary>
        /// There is no call here that switches back to the button's bounds once a custom position
        /// is set.
        /// </summary>
        public void SetOpeningPosition(Vector2 openingPosition)
        {
            m_OpeningPosition = openingPosition;
            m_UseCustomOpeningPosition = true;
        }
    }
}
