/*
 * Builds the Export page: a title, a wrapping grid with one selectable entry per project location,
 * and an Export button that opens a popup asking for a name and then exports the checked
 * locations. Entries are created in a coroutine that first downloads the project's thumbnail.png
 * and uses that one texture as the banner of every entry. The bottom container with the Export
 * button is built only after that wait. Callbacks on each entry keep the button's enabled state in
 * step with the selection. Listeners of OnRebuildUI are notified once that container exists, and
 * they can read it through ExportButtonsContainer.
 */
using Nuro.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core;
using WorldBuilder.Core.Commands;
using WorldBuilder.Core.Processes;
using WorldBuilder.Localization;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class UIExportPageController : MonoBehaviour, IUIExportPageController
    {
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;

        /// <summary>
        /// Null until the coroutine started by BuildPage has built the bottom container;
        /// OnRebuildUI fires right after it is set.
        /// </summary>
        public VisualElement ExportButtonsContainer => m_ExportButtonsContainer;

        private Button m_ExportButton;
        private VisualElement m_ExportButtonsContainer;

        public event Action OnRebuildUI;

        /// <summary>
        /// Does nothing when the page is closing. When it opens, it clears pageRoot and rebuilds
        /// everything, so repeated calls do not stack content.
        /// </summary>
        public void BuildPage(bool open, VisualElement pageRoot)
        {
            if (!open)
            {
                return;
            }

            pageRoot.Clear();
            m_ElementFactory.CreateLabel(pageRoot, "Export", LabelStyles.Title);
            m_ElementFactory.CreateLabel(pageRoot, $"select locations for export:", LabelStyles.Explanation);

            ScrollView scrollView = m_ElementFactory.CreateScrollView(pageRoot,
                ScrollViewMode.Vertical,
                ScrollViewStyles.Center);
            // Row direction plus wrapping lays the entries out as a grid that flows onto new lines
            // inside the vertical scroll.
            scrollView.contentContainer.style.flexDirection = FlexDirection.Row;
            scrollView.contentContainer.style.flexWrap = Wrap.Wrap;
            scrollView.style.flexGrow = 1;
            scrollView.style.flexShrink = 0;

            // The help button below is added straight away. The bottom container is added only
            // when the coroutine resumes after its download wait, so it ends up after the help
            // button in pageRoot.
            StartCoroutine(CreateEntries(scrollView, (entries) => {
                CreateBottomContainer(pageRoot, entries);
            }));
            m_ElementFactory.CreateHelpButton(pageRoot, "world-builder-export-menu");
        }

        /// <summary>
        /// Pairs a location with the UI entry that shows it, so the selection state can be mapped
        /// back to the location on export.
        /// </summary>
        private class Entry
        {
            public Location Location;
            public IUISelectionEntry SelectionEntry;

            public Entry(Location location, IUISelectionEntry selectionEntry)
            {
                Location = location;
                SelectionEntry = selectionEntry;
            }
        }

        void CreateBottomContainer(VisualElement pageRoot, List<Entry> entries)
        {
            VisualElement container = m_ElementFactory.CreateContainer(
                    pageRoot,
                    (ContainerStyles.Middle | ContainerStyles.Horizontal));
            m_ElementFactory.CreateSpaceHorizontal(container, 0f);
            m_ExportButton = m_ElementFactory.CreateButton(container, "Export", ButtonStyles.A);
            // The list of selected locations is built at click time, so it reflects the selection
            // when the button is pressed, not when the button was created.
            m_ExportButton.clicked +=
                () => OpenExportPopup(
                    entries
                     .FindAll(entry => entry.SelectionEntry.IsSelected)
                     .Select((selectedEntry) => selectedEntry.Location).ToList());
            // Sets the starting state; with nothing selected yet, the button starts disabled.
            ChangeExportButtonEnabledState(entries);
            m_ExportButtonsContainer = container;
            OnRebuildUI?.Invoke();
        }

        void OpenExportPopup(List<Location> selectedLocations)
        {
            PopupButton exportButton = new()
            {
                type = PopupButtonType.Positive,
                label = "Export"
            };

            PopupButton cancelButton = new()
            {
                type = PopupButtonType.Negative,
                label = "Cancel"
            };

            PopupButton[] popupButtons = new[] {
                exportButton,
                cancelButton
            };

            VisualElement container = m_ReferenceProvider.PopupSystem.ShowEmptyPopup("Export", popupButtons);
            TextField exportNameTextField = m_ElementFactory.CreateTextField(container, "Export Name", TextFieldStyles.A);

            // The export name is read from the text field when Export is clicked. The export
            // itself runs as the callback handed to AskForSavingLoadedLocationCommand rather than
            // directly.
            exportButton.onClick = () =>
            {
                AskForSavingLoadedLocationCommand command = new(() =>
                {
                    new ExportCommand(exportNameTextField.value, selectedLocations).Execute();
                });
                command.Execute();
            };
        }

        IUISelectionEntry CreateLocationEntry(Location location, ScrollView scrollView, Texture2D bannerTexture)
        {
            return m_ElementFactory.CreateSelectionEntry(scrollView, bannerTexture, false, ButtonStyles.None, location.Name, "SELECTED");
        }

        IEnumerator CreateEntries(ScrollView scrollView, Action<List<Entry>> onEntriesCreated)
        {
            // The cast result is used without a null check, so ReferenceProvider.Project must be a
            // Project here.
            Project project = m_ReferenceProvider.Project as Project;
            string thumbnailPath = Path.Combine(project.Path, "thumbnail.png");
            DownloadImageWebRequestProcess webRequestProcess = new(null, thumbnailPath, null);
            webRequestProcess.Start();

            // Entries are created only once the request has finished, and ResultTexture is then
            // shared by every entry.
            yield return new WaitUntil(webRequestProcess.IsFinished);

            List<Entry> entries = new List<Entry>();

            foreach (var location in project.Locations)
            {
                entries.Add(new Entry(location, CreateLocationEntry(location, scrollView, webRequestProcess.ResultTexture)));
            }

            // Invoked before the select callbacks are registered, so m_ExportButton already exists
            // by the time any selection change calls ChangeExportButtonEnabledState.
            onEntriesCreated?.Invoke(entries);

            // Register button callbacks
            foreach (Entry entry in entries)
            {
                entry.SelectionEntry.OnSelect += _ => ChangeExportButtonEnabledState(entries);
                entry.SelectionEntry.OnUnselect += _ => ChangeExportButtonEnabledState(entries);
            }
        }

        void ChangeExportButtonEnabledState(List<Entry> entries)
        {
            if (IsAnyLocationSelected(entries))
            {
                m_ExportButton.SetEnabled(true);
            }
            else
            {
                m_ExportButton.SetEnabled(false);
            }
        }

        /// <summary>
        /// Scans all entries and skips any without a selection entry. An empty list yields false,
        /// which leaves the button disabled.
        /// </summary>
        bool IsAnyLocationSelected(List<Entry> entries)
        {
            bool isAnyLocationSelected = false;
            foreach (Entry entry in entries)
            {
                if (entry.SelectionEntry != null && entry.SelectionEntry.IsSelected)
                {
                    isAnyLocationSelected = true;
                }
            }

            return isAnyLocationSelected;
        }
    }
}
