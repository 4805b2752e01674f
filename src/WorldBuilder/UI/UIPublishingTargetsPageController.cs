/*
 * Builds the Publishing Targets page: a centred title, an add button that opens a creation window,
 * and a table with one row per project publishing target. Each row shows the target's name, the
 * plugin that handles it, and edit and remove buttons. BuildPage is the entry point and caches the
 * page root and the project. While the page is open, Update rebuilds the content whenever the
 * project reports its targets as dirty, then clears the flag. The edit button looks up the
 * handling plugin again at click time, so it follows plugin changes made after the table was
 * built.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Publishing;

namespace WorldBuilder.UI
{
    public class UIPublishingTargetsPageController : MonoBehaviour
    {
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;
        [SerializeField]
        private UIDocument m_Document;

        /// <summary>
        /// Replaced by a fresh instance every time the top container is built, so visibility
        /// changes reach only the window from the latest build.
        /// </summary>
        private UICreatePublishingTargetWindow m_CreatePublishingTargetWindow;
        private VisualElement m_PageRoot;
        private bool m_IsOpen;
        /// <summary>
        /// Set only in BuildPage; Update reads it only while m_IsOpen is true, and the &amp;&amp;
        /// short-circuit relies on that before the first open.
        /// </summary>
        private Core.Project m_Project;

        void Update()
        {
            if (m_IsOpen && m_Project.ArePublishingTargetsDirty)
            {
                Refresh();
                // Cleared after rebuilding, so each dirty flag causes one rebuild rather than one
                // every frame.
                m_Project.SetArePublishingTargetsDirty(false);
            }
        }

        public void BuildPage(bool open, VisualElement pageRoot)
        {
            // Recorded before the early return, so Update stops refreshing as soon as the page is
            // closed.
            m_IsOpen = open;

            if (!open)
            {
                return;
            }

            pageRoot.Clear();
            m_PageRoot = pageRoot;

            BuildPageContent();

            // Assigned after the content is built; the table reads the project from the reference
            // provider itself.
            m_Project = (Core.Project)m_ReferenceProvider.Project;

            m_ElementFactory.CreateHelpButton(pageRoot, "world-builder-publishing-targets-menu", HelpButtonStyles.IconInTheCorner, "");
        }

        private void BuildPageContent()
        {
            m_ElementFactory.CreateLabel(m_PageRoot, "Publishing Targets", LabelStyles.TextAlignCenter);

            CreateTopContainer(m_PageRoot);
            CreatePublishingTargetTable(m_PageRoot);
        }

        private void Refresh()
        {
            // Reuses the cached root and rebuilds only the title, the top container and the table.
            m_PageRoot.Clear();
            BuildPageContent();
        }

        public void ChangeVisibilityCreateTargetWindow(bool value)
        {
            // Null until the page has been built once, so calls made before that do nothing.
            if (m_CreatePublishingTargetWindow == null)
            {
                return;
            }

            if (value)
            {
                m_CreatePublishingTargetWindow.Show();
            }
            else
            {
                m_CreatePublishingTargetWindow.Hide();
            }
        }

        private void CreateTopContainer(VisualElement parent)
        {
            var topContainer = m_ElementFactory.CreateContainer(parent);
            var addTargetButton = m_ElementFactory.CreateButton(topContainer, "Add Publishing Target");
            // Only the object is created here; CreateWindow runs on click and receives the
            // reference provider and the UI document.
            m_CreatePublishingTargetWindow = new UICreatePublishingTargetWindow();

            addTargetButton.clicked += () => 
            {
                m_CreatePublishingTargetWindow.CreateWindow(m_ReferenceProvider, m_Document);
            };
        }

        private void CreatePublishingTargetTable(VisualElement parent)
        {
            var entries = new string[] { "Publishing Target", "Plugin Name", "Actions" };
            var firstSize = 500;
            var secondSize = 500;
            // Column widths follow the header order: 500 for the target name, 500 for the plugin
            // name and 140 for the action buttons.
            var sizes = new int[] { firstSize, secondSize, 140 };

            var table = m_ElementFactory.CreateTable(parent, entries, sizes);
            table.Root.style.marginTop = 20;

            var project = (Core.Project)m_ReferenceProvider.Project;
            foreach (var publishingTarget in project.PublishingTargets)
            {
                var nameLabel = new Label
                {
                    text = publishingTarget.Name
                };

                var plugin = PublishingHelper.GetPublishingPluginForPublishingTarget(m_ReferenceProvider, publishingTarget);

                // An empty plugin cell marks a target whose type no loaded publishing plugin
                // handles.
                var pluginNameLabel = new Label
                {
                    text = plugin != null ? plugin.PluginName : ""
                };

                var actionBox = new VisualElement();
                actionBox.style.flexDirection = FlexDirection.Row;

                var editButton = m_ElementFactory.CreateButton(actionBox, "", ButtonStyles.IconButton, "", "", m_ReferenceProvider.IconProvider.GetIconByName("Edit"));
                editButton.clicked += () =>
                {
                    // The plugin is looked up again rather than captured, and if none is found the
                    // click does nothing.
                    var publishingPlugin = PublishingHelper.GetPublishingPluginForPublishingTarget(m_ReferenceProvider, publishingTarget);
                    if (publishingPlugin != null)
                    {
                        publishingPlugin.OpenEditPublishingTarget(publishingTarget);
                    }
                };

                var removeButton = m_ElementFactory.CreateButton(actionBox, "", ButtonStyles.IconButton, "", "", m_ReferenceProvider.IconProvider.GetIconByName("DeleteAsset"));
                removeButton.clicked += () =>
                {
                    // The deletion is passed as a callback to AskForRemoveCommand, together with
                    // the target name and a title; the project removes the target only when that
                    // callback runs.
                    var command = new Core.Commands.AskForRemoveCommand(publishingTarget.Name, "Remove Publishing Target", () => 
                    {
                        project.DeletePublishingTarget(publishingTarget);
                    });
                    command.Execute();
                };

                var rowEntries = new VisualElement[] { nameLabel, pluginNameLabel, actionBox };
                table.Add(rowEntries);
            }
        }
    }
}
