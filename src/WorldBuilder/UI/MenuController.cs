/*
 * Builds a side bar in which each registered item gets a button in the menu container and a hidden
 * panel in a content area, kept together in a MenuItem. OpenMenuItem, run by the buttons or by
 * other code, closes every other open item and re-enables its button, then shows the named panel
 * and disables its button. Each change is reported to the item's callback along with its panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// The side bar menu: a button per registered item; opening an item shows its page in its content area and hides the open one.
    /// </summary>
    public class MenuController : MonoBehaviour, IMenu
    {
        [SerializeField] private UIDocument m_Document;
        [SerializeField] private string m_MenuContainerName = "SidbarMenuContainer";
        [SerializeField] private string m_ContentAreaName = "MainContentArea";
        [SerializeField] private VisualTreeAsset m_MenuButtonTemplate;

        private readonly List<MenuItem> m_MenuItems = new List<MenuItem>();

        private VisualElement MenuContainer => m_Document.rootVisualElement.Q<VisualElement>(m_MenuContainerName);

        /// <summary>
        /// Takes contentAreaName before tooltip, unlike RegisterMenuItem; both pass them to
        /// RegisterItem in its own order, and this one uses an empty VisualElement as the panel.
        /// </summary>
        public void RegisterEmptyMenuItem(string name, Sprite icon, string label, string contentAreaName, string tooltip, Action<bool, VisualElement> onOpenClose)
        {
            RegisterItem(name, icon, label, tooltip, contentAreaName, new VisualElement(), onOpenClose);
        }

        public void RegisterMenuItem(string name, Sprite icon, string label, string tooltip, string contentAreaName, VisualTreeAsset template, Action<bool, VisualElement> onOpenClose)
        {
            RegisterItem(name, icon, label, tooltip, contentAreaName, template.Instantiate(), onOpenClose);
        }

        /// <summary>
        /// A height above 0 gives a fixed gap; 0 or less gives flexGrow 1, so the space takes up
        /// the container's free room.
        /// </summary>
        public void AddSpace(float height = 0)
        {
            VisualElement space = new VisualElement { name = "Space" };
            if (height > 0)
            {
                space.style.height = height;
            }
            else
            {
                space.style.flexGrow = 1;
            }
            MenuContainer.Add(space);
        }

        public bool OpenMenuItem(string name)
        {
            // With duplicate names the first registered item is found, so a later item's button
            // opens that first item.
            MenuItem selected = m_MenuItems.FirstOrDefault(item => item.name == name);
            if (selected == null)
            {
                return false;
            }

            // The selected item is excluded here, so opening an item that is already open keeps it
            // open and calls its callback with true again.
            foreach (MenuItem item in m_MenuItems.Where(item => item.isOpen && item != selected))
            {
                item.isOpen = false;
                item.panel.style.display = DisplayStyle.None;
                item.button.SetEnabled(true);
                item.onOpenClose?.Invoke(false, item.panel);
            }

            selected.isOpen = true;
            selected.panel.style.display = DisplayStyle.Flex;
            selected.button.SetEnabled(false);
            selected.onOpenClose?.Invoke(true, selected.panel);
            return true;
        }

        private void RegisterItem(string name, Sprite icon, string label, string tooltip, string contentAreaName, VisualElement panel, Action<bool, VisualElement> onOpenClose)
        {
            Button button = m_MenuButtonTemplate != null ? m_MenuButtonTemplate.Instantiate().Q<Button>() : new Button();
            button.name = name;
            button.text = label;
            button.tooltip = tooltip;
            if (icon != null)
            {
                // The icon goes on the button's first child if the button has children, and
                // otherwise on the button's own background.
                VisualElement iconElement = button.childCount > 0 ? button.Children().First() : button;
                iconElement.style.backgroundImage = new StyleBackground(icon);
            }
            button.clicked += () => OpenMenuItem(name);
            MenuContainer.Add(button);

            VisualElement root = m_Document.rootVisualElement;
            // An empty contentAreaName falls back to the configured default; a name that isn't
            // found falls back to the document root.
            VisualElement contentArea = root.Q<VisualElement>(string.IsNullOrEmpty(contentAreaName) ? m_ContentAreaName : contentAreaName) ?? root;
            panel.name = name + "Page";
            panel.style.flexGrow = 1;
            // Panels start hidden; nothing shows until OpenMenuItem runs.
            panel.style.display = DisplayStyle.None;
            contentArea.Add(panel);

            m_MenuItems.Add(new MenuItem { name = name, button = button, panel = panel, onOpenClose = onOpenClose });
        }

        private class MenuItem
        {
            public string name;
            public Button button;
            public VisualElement panel;
            public bool isOpen;
            public Action<bool, VisualElement> onOpenClose;
        }
    }
}
