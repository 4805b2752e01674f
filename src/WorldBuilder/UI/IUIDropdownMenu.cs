/*
 * Contract for a button that opens a menu: items are added one at a time, as a list of
 * DropdownItem, or as separators, and the label and opening position can be set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A button that opens a menu of items.
    /// </summary>
    public interface IUIDropdownMenu
    {
        Button Button { get; }
        void AddSeparator(string subMenuPath = null);
        void AddMenuItem(string menuName, Action<DropdownMenuAction> action, bool isActive = true);
        void AddMenuItemsList(List<DropdownItem> menuItems);
        void AddMenuItems(List<DropdownItem> menuItems, bool clearMenu = true);
        void SetLabelText(string labelText);
        void SetOpeningPosition(Vector2 openingPosition);
    }
}
