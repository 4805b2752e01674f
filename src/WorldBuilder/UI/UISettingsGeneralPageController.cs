/*
 * Builds the general settings page: a localized heading, a wrapping row of language entries, and a
 * help button. The language list is recreated on each build with English and German, each with a
 * flag icon from the icon provider, and the entry for the current language starts selected.
 * Selecting an entry switches the language, rebuilds this page, and then asks the settings menu
 * controller to rebuild itself. Language reads and writes both cast the localization system to the
 * concrete LocalizationSystem type, so any other implementation throws InvalidCastException.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Core.Localization;
using System.Collections.Generic;
using System;

namespace WorldBuilder.UI
{
    public class UISettingsGeneralPageController : MonoBehaviour
    {
        /// <summary>
        /// Pairs a language with the name shown on its entry and its flag texture.
        /// </summary>
        private class LanguageData
        {
            public LanguageData(SystemLanguage language, string displayedName, Texture2D flag)
            {
                Language = language;
                DisplayedName = displayedName;
                Flag = flag;
            }

            public SystemLanguage Language;
            public string DisplayedName;
            public Texture2D Flag;
        }

        [SerializeField] private ReferenceProvider m_ReferenceProvider;
        [SerializeField] private UISettingsMenuController m_SettingsMenuController;
        [SerializeField] private UIElementFactory m_ElementFactory;

        private const string GENERAL_SETTINGS_PAGE_TITLE_KEY = "GENERAL_SETTINGS_PAGE_TITLE";

        private List<LanguageData> m_Languages;

        /// <summary>
        /// Matches the page callback signature that the settings menu registers. Closing (open
        /// false) does nothing, and the root is cleared first so a rebuild replaces the page
        /// instead of appending to it.
        /// </summary>
        public void BuildPage(bool open, VisualElement pageRoot)
        {
            if (!open) return;

            pageRoot.Clear();

            m_ElementFactory.CreateLabelLocalized(pageRoot, GENERAL_SETTINGS_PAGE_TITLE_KEY, style: LabelStyles.Heading2);

            CreateLanguageSelection(pageRoot);

            m_ElementFactory.CreateHelpButton(pageRoot, "world-builder-general-settings-menu", HelpButtonStyles.Transparent);
        }

        private void FillLanguageData()
        {
            // The flag icons are looked up by name through the icon provider on every build.
            m_Languages = new()
            {
                new LanguageData(SystemLanguage.English, "English", m_ReferenceProvider.IconProvider.GetIconByName("FlagUK")),
                new LanguageData(SystemLanguage.German, "Deutsch", m_ReferenceProvider.IconProvider.GetIconByName("FlagGermany")),
            };
        }

        private void CreateLanguageSelection(VisualElement parent)
        {
            FillLanguageData();

            if (m_Languages == null)
                return;

            var currentLanguage = GetCurrentLanguage();
            var selectionGroup = m_ElementFactory.CreateSelectionGroup(true);
            var languageContainer = m_ElementFactory.CreateContainer(parent, ContainerStyles.HorizontalList);
            // Wrapping lets entries flow onto further lines when the row is too narrow.
            languageContainer.style.flexWrap = Wrap.Wrap;

            foreach (var languageData in m_Languages)
            {
                var entry = m_ElementFactory.CreateSelectionEntry(languageContainer, languageData.Flag, languageData.Language == currentLanguage, ButtonStyles.SelectionEntryLarge, languageData.DisplayedName, "", selectionGroup);
                // The foreach variable is captured per iteration, so each handler applies its own
                // language. The page and then the whole settings menu are rebuilt so their
                // localized text picks up the new language.
                entry.OnSelect += (_) => {
                    ChangeLanguage(languageData.Language);
                    BuildPage(true, parent);
                    m_SettingsMenuController.Rebuild();
                };
            }
        }

        private void ChangeLanguage(SystemLanguage language)
        {
            ((LocalizationSystem)m_ReferenceProvider.LocalizationSystem).ChangeLanguage(language);
        }

        private SystemLanguage GetCurrentLanguage()
        {
            return ((LocalizationSystem)m_ReferenceProvider.LocalizationSystem).Language;
        }
    }
}
