/*
 * Builds a tabbed page: each registered item gets a button in one container and a hidden panel in
 * another. Opening an item by name shows only that item's panel and disables only its button. The
 * item's callback receives true with its panel on open and false on close, so owners can build or
 * tear down panel content when it is shown. Names are not checked for duplicates: OpenMenuItem
 * would show every item with the name, while DeregisterMenuItem removes only the first.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;
using WorldBuilder.Core.Localization;

namespace WorldBuilder.UI
{
    public class UIMenuPage : IUIMenuPage
    {
        UIElementFactory m_ElementFactory = default;
        ILocalizationSystem m_LocalizationSystem = default;
        VisualElement m_MenuButtonContainer = default;
        VisualElement m_MenuContentContainer = default;

        /// <summary>
        /// Holds the items in registration order, which is also the order of their buttons.
        /// </summary>
        List<MenuItem> m_MenuItems = new();

        public UIMenuPage(UIElementFactory elementFactory, ILocalizationSystem localizationSystem, VisualElement buttonContainer, VisualElement contentContainer)
        {
            m_ElementFactory = elementFactory;
            m_LocalizationSystem = localizationSystem;
            m_MenuButtonContainer = buttonContainer;
            m_MenuContentContainer = contentContainer;
        }

        public void RegisterMenuItem(string name, string buttonLabel, string tooltip, Action<bool, VisualElement> onOpenCloseItem = null)
        {
            MenuItem menuItem = new MenuItem
            {
                name = name
            };

            menuItem.button = m_ElementFactory.CreateButton(m_MenuButtonContainer, buttonLabel, ButtonStyles.Section);
            menuItem.button.tooltip = tooltip;
            // The name is captured, so a click goes through the same lookup and open/close
            // notifications as a call to OpenMenuItem.
            menuItem.button.clicked += () => { OpenMenuItem(name); };
            m_MenuButtonContainer.Add(menuItem.button);

            VisualElement newPanel = new VisualElement();
            menuItem.item = newPanel;
            m_MenuContentContainer.Add(newPanel);
            // Panels start hidden; flexGrow 1 lets the visible one fill the content container.
            newPanel.style.display = DisplayStyle.None;
            newPanel.style.flexGrow = 1;

            menuItem.onOpenCloseItem = onOpenCloseItem;
            m_MenuItems.Add(menuItem);
        }

        public void RegisterMenuItemLocalized(string name, string buttonLabelKey, string tooltip, Action<bool, VisualElement> onOpenCloseItem = null)
        {
            // Only the button label is localized; the tooltip is passed through as given.
            RegisterMenuItem(name, m_LocalizationSystem.Localize(buttonLabelKey), tooltip, onOpenCloseItem);
        }

        public void DeregisterMenuItem(string name)
        {
            int index = GetMenuItemIndex(name);
            if (index == -1)
            {
                return;
            }

            MenuItem menuItem = m_MenuItems[index];

            m_MenuItems.RemoveAt(index);
            m_MenuButtonContainer.Remove(menuItem.button);
            // The close callback fires only if this item's panel was the visible one, so its owner
            // can clean up before the panel is removed.
            if (menuItem.item.style.display == DisplayStyle.Flex)
            {
                menuItem.onOpenCloseItem?.Invoke(false, menuItem.item);
            }
            m_MenuContentContainer.Remove(menuItem.item);
        }

        public bool OpenMenuItem(string name)
        {
            // Empty or unknown names change nothing and report false.
            if (GetMenuItemIndex(name) == -1)
            {
                return false;
            }

            // Notifies only the first visible panel, which relies on the loop below leaving at
            // most one panel displayed. Reopening the already open item closes it here and reopens
            // it below, so its owner sees false then true.
            foreach (MenuItem item in m_MenuItems)
            {
                if (item.item.style.display == DisplayStyle.Flex)
                {
                    item.onOpenCloseItem?.Invoke(false, item.item);
                    break;
                }
            }

            foreach (MenuItem item in m_MenuItems)
            {
                var isSelected = item.name == name;

                item.button.SetEnabled(!isSelected);
                item.item.style.display = isSelected ? DisplayStyle.Flex : DisplayStyle.None;

                if (isSelected)
                {
                    item.onOpenCloseItem?.Invoke(true, item.item);
                }
            }

            return true;
        }

        /// <summary>
        /// Linear search returning the first item with the name, or -1 for a null, empty or
        /// unregistered name.
        /// </summary>
        int GetMenuItemIndex(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return -1;
            }

            for (int i = 0; i < m_MenuItems.Count; ++i)
            {
                if (m_MenuItems[i].name == name)
                {
                    return i;
                }
            }

            return -1;
        }

        class MenuItem
        {
            public string name;
            public Button button;
            public VisualElement item;
            public Action<bool, VisualElement> onOpenCloseItem;
        }
    }
}
