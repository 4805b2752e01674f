/*
 * Builds the shortcuts settings page as a table with one row per registered command. Each row
 * holds the localized name and description, the key combination and the voice command. CombineKeys
 * turns each key binding into readable text by dropping everything up to the first slash and
 * joining the parts with " + ".
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Core.Commands;

namespace WorldBuilder.UI
{
    public class UISettingsShortcutsPageController : MonoBehaviour
    {
        [SerializeField] private ReferenceProvider m_ReferenceProvider;
        [SerializeField] private UIElementFactory m_ElementFactory;
        [SerializeField] private CommandMapper m_CommandMapper;

        private const string SHORTCUTS_SETTINGS_PAGE_TITLE_KEY = "SHORTCUTS_SETTINGS_PAGE_TITLE";

        public void BuildPage(bool open, VisualElement pageRoot)
        {
            if (!open) return;

            pageRoot.Clear();

            m_ElementFactory.CreateLabelLocalized(pageRoot, SHORTCUTS_SETTINGS_PAGE_TITLE_KEY, style: LabelStyles.Heading2);

            string[] tableLabels = { "Name", "Description", "Shortcut", "Voice Command" };
            // Widths are matched to the labels by position.
            int[] tableLabelWidths = { 250, 0, 150, 350 };
            var shortcutTable = m_ElementFactory.CreateTable(pageRoot, tableLabels, tableLabelWidths);

            foreach (var cmd in m_CommandMapper.RegisteredCommandMapEntries)
            {
                string[] dataRow = { m_ReferenceProvider.LocalizationSystem.Localize(cmd.NameLocalizationKey), m_ReferenceProvider.LocalizationSystem.Localize(cmd.DescriptionLocalizationKey), CombineKeys(cmd.Modifier1, cmd.Modifier2, cmd.MainKey), cmd.VoiceCommand };
                shortcutTable.Add(dataRow);
            }

            m_ElementFactory.CreateHelpButton(pageRoot, "world-builder-shortcuts-menu", HelpButtonStyles.Transparent);
        }

        /// <summary>
        /// Null or empty modifiers are skipped, but mainKey must be non-null. Each part loses
        /// everything up to and including its first '/'. A part without a slash is kept whole
        /// because IndexOf returns -1 and Remove(0, 0) removes nothing. For example,
        /// "&lt;Keyboard&gt;/ctrl", null and "&lt;Keyboard&gt;/s" give "ctrl + s".
        /// </summary>
        private string CombineKeys(string modifier1, string modifier2, string mainKey)
        {
            var full = "";
            if (!string.IsNullOrEmpty(modifier1))
                full += modifier1.Remove(0, modifier1.IndexOf('/') + 1) + " + ";
            if (!string.IsNullOrEmpty(modifier2))
                full += modifier2.Remove(0, modifier2.IndexOf('/') + 1) + " + ";
            
            full += mainKey.Remove(0, mainKey.IndexOf('/') + 1);

            return full;
        }
    }
}
