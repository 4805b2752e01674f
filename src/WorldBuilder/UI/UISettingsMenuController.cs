/*
 * Builds the settings menu the first time it is opened and reuses it afterwards. The first open
 * clears the page root and creates a localized menu page. It then registers General, Shortcuts and
 * Tools, plus Themes when theme selection is allowed, each with its page controller's BuildPage as
 * the callback. Finally it raises OnMenuBuild and opens General, while later opens just open
 * General again. Rebuild drops the menu and reruns the first-open path on the stored root.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UISettingsMenuController : MonoBehaviour, ISubMenu
    {
        //General References
        [Header("General References")]
        [SerializeField] private UIElementFactory m_ElementFactory;

        //Page controller references
        [Header("Page Controller References")]
        [SerializeField] private UISettingsGeneralPageController m_GeneralPageController;
        [SerializeField] private UISettingsShortcutsPageController m_ShortcutsPageController;
        [SerializeField] private UISettingsToolsPageController m_ToolsPageController;
        [SerializeField] private UISettingsThemesPageController m_ThemesPageController;

        private IUIMenuPage m_SettingsMenu;
        private VisualElement m_PageRoot;

        /// <summary>
        /// Raised once per build, after the built-in items are registered and before General is
        /// opened, so subscribers can add items to the new menu.
        /// </summary>
        public event Action<IUIMenuPage> OnMenuBuild;

        public void OnMenuOpenClose(bool open, VisualElement pageRoot)
        {
            if (!open) return;

            // An existing menu is reused even if a different pageRoot is passed.
            if (m_SettingsMenu != null)
            {
                m_SettingsMenu.OpenMenuItem("General");
                return;
            }

            pageRoot.Clear();
            m_SettingsMenu = m_ElementFactory.CreateMenuPageLocalized(pageRoot, "SETTINGS_MENU_TITLE");

            m_SettingsMenu.RegisterMenuItemLocalized("General", "SETTINGS_MENU_GENERAL", "#SETTINGS_MENU_GENERAL", m_GeneralPageController.BuildPage);
            m_SettingsMenu.RegisterMenuItemLocalized("Shortcuts", "SETTINGS_MENU_SHORTCUTS", "#SETTINGS_MENU_SHORTCUTS", m_ShortcutsPageController.BuildPage);
            m_SettingsMenu.RegisterMenuItemLocalized("Tools", "SETTINGS_MENU_TOOLS", "#SETTINGS_MENU_TOOLS", m_ToolsPageController.BuildPage);
            if (m_ThemesPageController.IsThemeSelectionAllowed)
            {
                m_SettingsMenu.RegisterMenuItemLocalized("Themes", "SETTINGS_MENU_THEMES", "#SETTINGS_MENU_THEMES", m_ThemesPageController.BuildPage);
            }   
            OnMenuBuild?.Invoke(m_SettingsMenu);

            m_SettingsMenu.OpenMenuItem("General");
            // The root is stored only after the first build; until then Rebuild does nothing.
            m_PageRoot = pageRoot;
        }

        public void Rebuild(string openItem = "")
        {
            if (m_PageRoot == null) return;

            m_SettingsMenu = null;
            OnMenuOpenClose(true, m_PageRoot);

            // The requested item is opened after the rebuild has already opened General.
            if (!string.IsNullOrEmpty(openItem))
                m_SettingsMenu.OpenMenuItem(openItem);
        }

        /// <summary>
        /// Throws NullReferenceException if called before the menu has been opened for the first
        /// time.
        /// </summary>
        public void OpenMenuItem(string name)
        {
            m_SettingsMenu.OpenMenuItem(name);
        }
    }
}
