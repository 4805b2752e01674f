/*
 * Builds the theme settings page: a title, a toggle for using a custom theme, a dropdown of
 * available themes and a help button. Changing the toggle writes straight to the theme loader and
 * also enables or disables the dropdown. Picking a theme does not apply it at once. A yes/no popup
 * asks for confirmation, and declining, or picking a name the loader doesn't know, sets the
 * dropdown back to the current theme name without raising another change event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class UISettingsThemesPageController : MonoBehaviour
    {
        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;
        [SerializeField]
        private UICustomThemeLoader m_ThemeLoader;
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private PopupSystem m_PopupSystem;

        private const string THEMES_SETTINGS_PAGE_TITLE_KEY = "THEMES_SETTINGS_PAGE_TITLE";
        private const string THEMES_SETTINGS_PAGE_USE_CUSTOM_THEME_KEY = "THEMES_SETTINGS_PAGE_USE_CUSTOM_THEME";
        private const string THEMES_SETTINGS_PAGE_THEME_SELECTION_KEY = "THEMES_SETTINGS_PAGE_THEME_SELECTION";
        private const string THEMES_SETTINGS_PAGE_CONFIRM_TITLE_KEY = "THEMES_SETTINGS_PAGE_CONFIRM_TITLE";
        private const string THEMES_SETTINGS_PAGE_CONFIRM_TEXT_KEY = "THEMES_SETTINGS_PAGE_CONFIRM_TEXT";

        /// <summary>
        /// Returns false when no theme loader is assigned, instead of dereferencing it.
        /// </summary>
        public bool IsThemeSelectionAllowed => m_ThemeLoader != null && m_ThemeLoader.IsThemeSelectionAllowed;

        /// <summary>
        /// Does nothing when open is false. Otherwise it clears the root and recreates every
        /// control, so reopening the page doesn't stack duplicates.
        /// </summary>
        public void BuildPage(bool open, VisualElement pageRoot)
        {
            if(!open)
                return;

            pageRoot.Clear();

            m_ElementFactory.CreateLabelLocalized(pageRoot, THEMES_SETTINGS_PAGE_TITLE_KEY, LabelStyles.Title1, "", "");
            Toggle useCustomTheme = m_ElementFactory.CreateToggleLocalized(pageRoot, THEMES_SETTINGS_PAGE_USE_CUSTOM_THEME_KEY, m_ThemeLoader.UseSelectedTheme, ToggleStyles.Standard, "", "");
            // The first of two callbacks on this toggle; it stores the new value in the loader.
            useCustomTheme.RegisterValueChangedCallback(evt => { m_ThemeLoader.SetUseSelectedTheme(evt.newValue); });
            DropdownField themeSelectionDropdown = m_ElementFactory.CreateDropdownFieldLocalized(pageRoot, THEMES_SETTINGS_PAGE_THEME_SELECTION_KEY, m_ThemeLoader.AvailableThemeNames, m_ThemeLoader.GetCurrentThemeId(), DropdownStyles.Standard, LabelStyles.TextElement, "", "");
            themeSelectionDropdown.RegisterValueChangedCallback(evt => { DropDownValueChangedCallback(themeSelectionDropdown, evt.newValue); });
            // The dropdown's initial enabled state is applied one frame after building, not here.
            StartCoroutine(SetInitialDropdownStatusCoroutine(themeSelectionDropdown));
            // The second callback on the same toggle keeps the dropdown enabled only while a
            // custom theme is in use.
            useCustomTheme.RegisterValueChangedCallback(evt => { themeSelectionDropdown.SetEnabled(evt.newValue); });
            m_ElementFactory.CreateHelpButton(pageRoot, "world-builder-themes-menu", HelpButtonStyles.TopRight);
        }

        /// <summary>
        /// Runs on every user change of the dropdown. The dictionary supplies the ACTIVE_THEME_NAME
        /// and NEW_THEME_NAME placeholders of the localized confirmation text.
        /// </summary>
        private void DropDownValueChangedCallback(DropdownField dropdown, string newValue)
        {
            if(m_ThemeLoader.DoesThemeExists(newValue))
            {
                Dictionary<string, string> replacementDictionary = new Dictionary<string, string>();
                replacementDictionary.Add("ACTIVE_THEME_NAME", m_ThemeLoader.GetCurrentThemeName());
                replacementDictionary.Add("NEW_THEME_NAME", newValue);

                // Yes applies the chosen theme. No reverts the dropdown with
                // SetValueWithoutNotify, so this callback isn't triggered a second time.
                m_PopupSystem.ShowYesNoPopup(m_ReferenceProvider.LocalizationSystem.Localize(THEMES_SETTINGS_PAGE_CONFIRM_TITLE_KEY),
                                                m_ReferenceProvider.LocalizationSystem.Localize(THEMES_SETTINGS_PAGE_CONFIRM_TEXT_KEY, replacementDictionary),
                                                () => { ChangeTheme(newValue); },
                                                () => { dropdown.SetValueWithoutNotify(m_ThemeLoader.GetCurrentThemeName()); });
            }
            else
            {
                // An unknown name is rejected without a popup by restoring the current theme name.
                dropdown.SetValueWithoutNotify(m_ThemeLoader.GetCurrentThemeName());
            }
        }

        private void ChangeTheme(string name)
        {
            m_ThemeLoader.ChangeTheme(name, true);
        }

        /// <summary>
        /// Waits one frame, then enables the dropdown only if UseSelectedTheme is set.
        /// </summary>
        private IEnumerator SetInitialDropdownStatusCoroutine(DropdownField dropdown)
        {
            yield return null;
            dropdown.SetEnabled(m_ThemeLoader.UseSelectedTheme);
        }
    }
}
