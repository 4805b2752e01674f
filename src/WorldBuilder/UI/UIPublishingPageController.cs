/*
 * Builds the Publishing page from two tables, one for the project's exports and one for its
 * publishing targets, plus a Publish button. The button is enabled only while at least one export
 * and one target are checked. Export toggles behave as a single choice. Both toggle lists stay
 * parallel to the data they were built from, so a toggle's index identifies its export or target.
 * On Publish, each checked target's plugin creates one process, and these are chained into a
 * container process that is then started. While the page is open, Update polls the project's dirty
 * flags and rebuilds the content when exports or targets change.
 */
using Daltavio.Processes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core;
using WorldBuilder.Core.Commands;
using WorldBuilder.Plugins;
using WorldBuilder.Publishing;

namespace WorldBuilder.UI
{
    public class UIPublishingPageController : MonoBehaviour
    {
        /// <summary>
        /// Writes the export time with hyphens between the hour, minute and second as well as
        /// between the date parts.
        /// </summary>
        private const string DATE_FORMAT_PATTERN = "yyyy-MM-dd HH-mm-ss";

        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;

        VisualElement m_PageRoot;
        bool m_IsOpen;

        private Project m_Project;
        /// <summary>
        /// Index-aligned with m_SortedExports: toggle i belongs to export i.
        /// </summary>
        private List<Toggle> m_SelectedExportToggles = new();
        private List<Export> m_SortedExports = new();
        /// <summary>
        /// Index-aligned with project.PublishingTargets in enumeration order, which
        /// GetSelectedTargets relies on.
        /// </summary>
        private List<Toggle> m_SelectedPublishingTargetToggles = new();
        private Button m_PublishButton;

        /// <summary>
        /// Each dirty flag triggers its own full rebuild and is then cleared, so if both are set in
        /// the same frame the page is rebuilt twice. Any rebuild discards the current toggle
        /// selection.
        /// </summary>
        private void Update()
        {
            if (m_IsOpen)
            {
                if (m_Project.AreExportsDirty)
                {
                    Refresh();
                    m_Project.SetAreExportsDirty(false);
                }
                if (m_Project.ArePublishingTargetsDirty)
                {
                    Refresh();
                    m_Project.SetArePublishingTargetsDirty(false);
                }
            }
        }

        public void BuildPage(bool open, VisualElement pageRoot)
        {
            m_IsOpen = open;
            if (!open)
            {
                return;
            }

            pageRoot.Clear();
            m_PageRoot = pageRoot;
            BuildPageContent();

            // Update reads this only on later frames while the page is open, so assigning it after
            // BuildPageContent is enough.
            m_Project = m_ReferenceProvider.Project as Project;

            m_IsOpen = true;
            m_ElementFactory.CreateHelpButton(pageRoot, "world-builder-publishing-menu");
        }

        private void BuildPageContent()
        {
            m_ElementFactory.CreateLabel(m_PageRoot, "Publishing", LabelStyles.Title);
            CreateExportTable(m_PageRoot);
            m_ElementFactory.CreateSpaceVertical(m_PageRoot, 20f);
            CreatePublishingTargetTable(m_PageRoot);
            CreateBottomContainer(m_PageRoot);
        }

        /// <summary>
        /// Clears and rebuilds both tables and the bottom container, which creates fresh toggles
        /// and a fresh Publish button.
        /// </summary>
        private void Refresh()
        {
            m_PageRoot.Clear();
            BuildPageContent();
        }

        private void CreateExportTable(VisualElement parent)
        {
            string[] labels = new[]
            {
                "Select",
                "Export",
                "Date",
                "Actions"
            };
            // Widths pair with the labels by position: 70 for the toggle, 500 each for name and
            // date, and 140 for the action icons.
            int[] widths = new[]
            {
                70,
                500,
                500,
                140
            };
            IUITable table = m_ElementFactory.CreateTable(
                parent,
                labels,
                widths,
                TableStyles.Localized,
                TableLabelStyles.Localized,
                TableEntryStyles.Localized);
            table.Root.style.minHeight = 300;

            Project project = m_ReferenceProvider.Project as Project;
            m_SelectedExportToggles.Clear();
            // Sorted on a copy, oldest first by ExportTimeStamp, so the project's own list order
            // is left untouched.
            List<Export> exports = new(project.Exports);
            exports.Sort((x, y) =>
            {
                return DateTime.Compare(x.ExportTimeStamp, y.ExportTimeStamp);
            });
            // Kept so GetExport can map the index of the checked toggle back to an export in this
            // same sorted order.
            m_SortedExports = exports;
            foreach(Export export in exports)
            {
                Toggle toggle = new();
                m_SelectedExportToggles.Add(toggle);
                toggle.RegisterCallback<ChangeEvent<bool>>(ExportSelectionChangedCallback);

                Label nameLabel = new()
                {
                    text = export.Name,
                };
                Label dateLabel = new()
                {
                    text = export.ExportTimeStamp.ToString(DATE_FORMAT_PATTERN),
                };

                VisualElement actionContainer = new();
                actionContainer.style.flexDirection = FlexDirection.Row;

                Button deleteButton = m_ElementFactory.CreateButton(
                    actionContainer,
                    "",
                    buttonStyles: ButtonStyles.TransparentBackground,
                    icon: m_ReferenceProvider.IconProvider.GetIconByName("DeleteAsset"));
                // The removal is passed to AskForRemoveCommand as an action, together with the
                // export name and a title, rather than performed on click.
                deleteButton.clicked += () =>
                {
                    Action removeAction = () => project.DeleteExport(export);

                    AskForRemoveCommand command = new AskForRemoveCommand(export.Name, "Remove Export", removeAction);
                    command.Execute();
                };

                VisualElement[] entries = new[]
                {
                    toggle,
                    nameLabel,
                    dateLabel,
                    actionContainer
                };
                table.Add(entries);
            }
        }

        private void CreatePublishingTargetTable(VisualElement parent)
        {
            string[] labels = new[]
            {
                "Select",
                "Publishing Target",
                "Plugin Name",
                "Actions"
            };
            int[] widths = new[]
            {
                70,
                500,
                500,
                140
            };
            IUITable table = m_ElementFactory.CreateTable(
                parent,
                labels,
                widths,
                TableStyles.Localized,
                TableLabelStyles.Localized,
                TableEntryStyles.Localized);
            table.Root.style.marginTop = 10;
            table.Root.style.minHeight = 300;

            Project project = m_ReferenceProvider.Project as Project;
            m_SelectedPublishingTargetToggles.Clear();
            foreach (PublishingTarget publishingTarget in project.PublishingTargets)
            {
                Toggle toggle = new();
                // Each target toggle re-evaluates the Publish button whenever it changes. Unlike
                // exports, any number of targets can be checked at once.
                toggle.RegisterValueChangedCallback(_ =>
                {
                    ChangePublishButtonEnabledState();
                });
                m_SelectedPublishingTargetToggles.Add(toggle);

                Label nameLabel = new()
                {
                    text = publishingTarget.Name,
                };
                // The plugin name column stays empty when no plugin is found for the target.
                IPublishing publishingPlugin = PublishingHelper.GetPublishingPluginForPublishingTarget(m_ReferenceProvider, publishingTarget);
                Label pluginNameLabel = new()
                {
                    text = publishingPlugin != null ? publishingPlugin.PluginName : "",
                };

                VisualElement actionContainer = new();
                actionContainer.style.flexDirection = FlexDirection.Row;
                Button editButton = m_ElementFactory.CreateButton(
                    actionContainer,
                    "",
                    buttonStyles: ButtonStyles.TransparentBackground,
                    icon: m_ReferenceProvider.IconProvider.GetIconByName("Edit"));
                // The plugin is looked up again at click time, and nothing opens if none is found.
                editButton.clicked += () =>
                {
                    PublishingHelper.GetPublishingPluginForPublishingTarget(m_ReferenceProvider, publishingTarget)?.OpenEditPublishingTarget(publishingTarget);
                };
                Button deleteButton = m_ElementFactory.CreateButton(
                    actionContainer,
                    "",
                    buttonStyles: ButtonStyles.TransparentBackground,
                    icon: m_ReferenceProvider.IconProvider.GetIconByName("DeleteAsset"));
                deleteButton.clicked += () =>
                {
                    Action removeAction = () => project.DeletePublishingTarget(publishingTarget);

                    AskForRemoveCommand command = new AskForRemoveCommand(publishingTarget.Name, "Remove Publishing Target", removeAction);
                    command.Execute();
                };

                VisualElement[] entries = new[]
                {
                    toggle,
                    nameLabel,
                    pluginNameLabel,
                    actionContainer
                };
                table.Add(entries);
            }
        }

        /// <summary>
        /// Makes the export toggles act like radio buttons by clearing every other checked toggle
        /// without notify, so clearing them does not re-enter this callback. Example: with the
        /// first export checked, checking the third clears the first and leaves only the third set.
        /// Unchecking the current one leaves none set.
        /// </summary>
        private void ExportSelectionChangedCallback(ChangeEvent<bool> evt)
        {
            Toggle currentToggle = evt.currentTarget as Toggle;
            foreach(Toggle toggle in m_SelectedExportToggles)
            {
                if (toggle.value == true && toggle != currentToggle)
                {
                    toggle.SetValueWithoutNotify(false);
                }
            }

            ChangePublishButtonEnabledState();
        }

        void CreateBottomContainer(VisualElement parent)
        {
            VisualElement container = m_ElementFactory.CreateContainer(
                    parent,
                    (ContainerStyles.Middle | ContainerStyles.Horizontal));
            m_ElementFactory.CreateSpaceHorizontal(container, 0f);
            m_PublishButton = m_ElementFactory.CreateButton(container, "Publish", ButtonStyles.A);

            Project project = m_ReferenceProvider.Project as Project;
            // The click handler does nothing unless GetExport finds a checked export.
            m_PublishButton.clicked += () =>
            {
                Export export = GetExport(project);
                if (export != null)
                {
                    ContainerProcess publishingPipelineProcess = new("Publishing processes");
                    List<PublishingTarget> publishingTargets = GetSelectedTargets(project);

                    // Each process is added together with the one created for the previous target.
                    // For targets A, B and C, A is added with null, B with A and C with B.
                    Daltavio.Processes.Process previousProcess = null;
                    foreach (PublishingTarget publishingTarget in publishingTargets)
                    {
                        Daltavio.Processes.Process publishProcess = PublishingHelper.GetPublishingPluginForPublishingTarget(m_ReferenceProvider, publishingTarget)?.CreatePublishProcess(export, publishingTarget);
                        publishingPipelineProcess.Add(publishProcess, previousProcess);
                        previousProcess = publishProcess;
                    }
                    publishingPipelineProcess?.Start();
                }
            };

            // Called last, after both tables have filled their toggle lists. With nothing checked
            // yet, the button starts disabled.
            ChangePublishButtonEnabledState();
        }

        /// <summary>
        /// Takes the first checked toggle. A result of -1 (nothing checked) or an index past the
        /// sorted list yields null.
        /// </summary>
        Export GetExport(Project project)
        {
            Export export = null;
            int exportIndex = m_SelectedExportToggles.FindIndex(x => x.value == true);
            if (exportIndex != -1 && exportIndex < m_SortedExports.Count)
            {
                export = m_SortedExports[exportIndex];
            }
            return export;
        }

        /// <summary>
        /// Walks the toggles by index and picks the target at the same index in
        /// project.PublishingTargets, which depends on both lists being built in the same order.
        /// </summary>
        List<PublishingTarget> GetSelectedTargets(Project project)
        {
            List<PublishingTarget> selectedTargets = new();
            for (int i = 0; i < m_SelectedPublishingTargetToggles.Count; i++)
            {
                if (m_SelectedPublishingTargetToggles[i].value)
                {
                    selectedTargets.Add(project.PublishingTargets[i]);
                }
            }
            return selectedTargets;
        }

        /// <summary>
        /// The button is disabled when either toggle list is empty or has nothing checked; it is
        /// enabled only when both have a checked toggle.
        /// </summary>
        void ChangePublishButtonEnabledState()
        {
            if (!IsAnyExportSelected() || !IsAnyPublishingTargetSelected())
            {
                m_PublishButton.SetEnabled(false);
            }
            else
            {
                m_PublishButton.SetEnabled(true);
            }
        }

        bool IsAnyExportSelected()
        {
            if (m_SelectedExportToggles.Count == 0)
            {
                return false;
            }
            foreach (Toggle toggle in m_SelectedExportToggles)
            {
                if (toggle.value)
                {
                    return true;
                }
            }
            return false;
        }

        bool IsAnyPublishingTargetSelected()
        {
            if (m_SelectedPublishingTargetToggles.Count == 0)
            {
                return false;
            }
            foreach (Toggle toggle in m_SelectedPublishingTargetToggles)
            {
                if (toggle.value)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
