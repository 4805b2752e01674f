/*
 * Builds the Wizards page: a centred title, a table of the wizard plugins marked visible with
 * their name and description, and a help button. Each row has a play button that hands its wizard
 * to the wizard runner. BuildPage with open false only records the state. With open true it clears
 * the given root and rebuilds everything, so reopening never duplicates rows.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIWizardsPageController : MonoBehaviour
    {
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private Plugins.ReferenceProvider m_ReferenceProvider;

        private bool m_IsOpen;
        private VisualElement m_PageRoot;

        public void BuildPage(bool open, VisualElement pageRoot)
        {
            m_IsOpen = open;

            if (!open)
            {
                return;
            }

            // Clearing first drops any content left from a previous open before the table is
            // rebuilt.
            pageRoot.Clear();
            m_PageRoot = pageRoot;

            BuildPageContent();
            m_ElementFactory.CreateHelpButton(pageRoot, "world-builder-wizards-menu", HelpButtonStyles.IconInTheCorner, "");

            m_IsOpen = true;
        }

        private void BuildPageContent()
        {
            m_ElementFactory.CreateLabel(m_PageRoot, "Wizards", LabelStyles.TextAlignCenter);

            CreateWizardsTable(m_PageRoot);
        }

        private void CreateWizardsTable(VisualElement parent)
        {
            var entries = new string[] { "Name", "Description", "Actions" };
            var firstSize = 500;
            var secondSize = 500;
            // Widths follow the header order: 500 for the name, 500 for the description and 140
            // for the actions.
            var sizes = new int[] { firstSize, secondSize, 140 };

            var table = m_ElementFactory.CreateTable(parent, entries, sizes);

            foreach (var wizard in m_ReferenceProvider.PluginProvider.GetPlugins<IWizard>())
            {
                // Hidden wizards are left out of the table but are still returned by the plugin
                // provider.
                if (!wizard.VisibleInWizardList)
                {
                    continue;
                }

                var nameLabel = new Label
                {
                    text = wizard.WizardName
                };

                var descriptionLabel = new Label
                {
                    text = wizard.WizardDescription
                };

                var actionBox = new VisualElement();
                actionBox.style.flexDirection = FlexDirection.Row;

                var runButton = m_ElementFactory.CreateButton(actionBox, "", ButtonStyles.IconButton, "", "", m_ReferenceProvider.IconProvider.GetIconByName("Play"));
                runButton.clicked += () => 
                {
                    // The wizard is captured per row, so each button runs its own wizard.
                    m_ReferenceProvider.WizardRunner.RunWizard(wizard);
                };

                var rowEntries = new VisualElement[] { nameLabel, descriptionLabel, actionBox };
                table.Add(rowEntries);
            }
        }
    }
}
