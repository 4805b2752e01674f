/*
 * Builds the tools settings page: a title, a path picker bound to the "hopperPath" entry of the
 * builder settings, and a help button. It builds only when open is true and clears the root first,
 * so reopening rebuilds the page from scratch.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Signals;

namespace WorldBuilder.UI
{
    public class UISettingsToolsPageController : MonoBehaviour
    {
        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        private const string TOOLS_SETTINGS_PAGE_TITLE_KEY = "TOOLS_SETTINGS_PAGE_TITLE";

        public void BuildPage(bool open, VisualElement pageRoot)
        {
            if(!open)
                return;

            pageRoot.Clear();

            m_ElementFactory.CreateLabelLocalized(pageRoot, TOOLS_SETTINGS_PAGE_TITLE_KEY, LabelStyles.Title1, "", "");
            VisualElement hopperPathElement = m_ElementFactory.CreateSetApplicationPathGUI(pageRoot, "Hopper path", "Change Path", m_ReferenceProvider.BuilderSettings, "hopperPath", TextFieldStyles.Standard, "");
            // Q<Button>(null) finds the first Button inside the path element; its top and bottom
            // margins are zeroed.
            hopperPathElement.Q<Button>(null).style.marginBottom = 0;
            hopperPathElement.Q<Button>(null).style.marginTop = 0;
            m_ElementFactory.CreateHelpButton(pageRoot, "world-builder-tools-menu", HelpButtonStyles.TopRight);
        }
    }
}
