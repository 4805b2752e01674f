/*
 * Builds the location manager page: a wrapping grid with one selection entry per project location,
 * followed by a tile for creating a new location. All entries share the project's thumbnail as
 * their banner. The entries are added by a coroutine after that thumbnail has loaded, so the
 * heading and help button appear first. Selecting an entry or the create tile first runs the
 * ask-to-save command, then loads or creates the location and switches the side menu to the
 * location view. Rename and delete go through popups, and on success they rebuild the whole page
 * on the same root.
 */
using Daltavio.Processes;
using WorldBuilder.Core;
using WorldBuilder.Core.Processes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using static WorldBuilder.UI.PopupSystem;

namespace WorldBuilder.UI
{
    public class UILocationManagerController : MonoBehaviour
    {
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private WorldBuilder.Plugins.ReferenceProvider m_ReferenceProvider;
        [SerializeField]
        private MenuController m_SideMenuController;

        [SerializeField]
        private Texture2D m_AddIcon;
        [SerializeField]
        private Texture2D m_EditIcon;
        [SerializeField]
        private Texture2D m_DeleteIcon;

        /// <summary>
        /// USS class names that give the hand-built create tile and its icon their look, since that
        /// tile is not made by the element factory.
        /// </summary>
        private const string SELECTION_ENTRY_BUTTON_BASE_STYLE_NAME = "button-selection-entry-base";
        private const string CREATE_SELECTION_BUTTON_STYLE_NAME = "button-create-selection-entry";
        private const string CREATE_SELECTION_BUTTON_ICON_STYLE_NAME = "button-icon-create-selection-entry";

        /// <summary>
        /// Name under which the side menu is asked to open the location view after a location is
        /// loaded or created.
        /// </summary>
        private const string LOCATION_VIEW_MENU_NAME = "LocationView";

        /// <summary>
        /// Width in pixels of the text field container in the create and edit popups, which sets
        /// how wide those popups appear.
        /// </summary>
        private const int CREATE_OR_CHANGE_LOCATION_POPUP_WIDTH = 400;

        public void BuildPage(bool open, VisualElement pageRoot)
        {
            // Only an opening call builds the page; a closing call leaves the current content as
            // it is.
            if (!open)
                return;

            // Clearing first lets the rename and delete handlers call BuildPage again on the same
            // root; without it the heading, grid and help button would be appended a second time.
            pageRoot.Clear();

            // Heading
            m_ElementFactory.CreateLabel(pageRoot, "Location Manager", LabelStyles.SectionHeader);

            // Create a Container for the location entries
            var scrollView = m_ElementFactory.CreateScrollView(pageRoot, ScrollViewMode.Vertical, ScrollViewStyles.Default, "");
            // Row direction with wrapping lays the entries out as a grid that flows onto new
            // lines; growing but not shrinking lets the list take the remaining height without
            // being squeezed by the help button.
            scrollView.contentContainer.style.flexDirection = FlexDirection.Row;
            scrollView.contentContainer.style.flexWrap = Wrap.Wrap;
            scrollView.style.flexGrow = 1.0f;
            scrollView.style.flexShrink = 0.0f;

            // Entries are added later, once the thumbnail has loaded; the help button below goes
            // into the page root rather than the scroll view, so it stays after the list however
            // late the entries arrive.
            StartCoroutine(CreateEntries(scrollView, pageRoot));

            // Add a help button
            m_ElementFactory.CreateHelpButton(pageRoot, "world-builder-location-manager", HelpButtonStyles.Default);
        }

        /// <summary>
        /// Adds one selection entry for a location and marks it selected when it is the currently
        /// loaded location (compared with ==). The edit and delete buttons sit in the entry's top
        /// element and capture project, location and page root so their popups can rebuild this
        /// page.
        /// </summary>
        private void CreateLocationEntry(Project project, 
            Location location,
            ScrollView scrollView,
            Texture2D bannerTexture,
            VisualElement pageRoot)
        {
            // Create entry container
            var entry = m_ElementFactory.CreateSelectionEntry(scrollView, bannerTexture, m_ReferenceProvider.LoadedLocation == location, 
                ButtonStyles.Default, location.Name, "ACTIVE");
            // Create edit button
            var editButton = m_ElementFactory.CreateButton(entry.TopElement, "", ButtonStyles.Transparent | ButtonStyles.IconSmall | ButtonStyles.Round,
                "", "", m_EditIcon, null, "");
            editButton.clicked += () => OnEditLocationButtonClicked(project, location, pageRoot);
            editButton.tooltip = "#LOCATION_MANAGER_EDIT_LOCATION";
            m_ElementFactory.CreateSpaceHorizontal(entry.TopElement, 0.0f);
            // Create delete button
            var deleteButton = m_ElementFactory.CreateButton(entry.TopElement, "", ButtonStyles.IconSmall | ButtonStyles.Round | ButtonStyles.Warning,
                "", "", m_DeleteIcon, null, "");
            deleteButton.clicked += () => OnDeleteLocationButtonClicked(project, location, pageRoot);
            deleteButton.tooltip = "#LOCATION_MANAGER_DELETE_LOCATION";

            // Hide the buttons for the active location
            if (entry.IsSelected)
            {
                // The loaded location offers no rename or delete here; hiding the buttons rather
                // than not creating them keeps every entry's layout the same.
                editButton.style.display = DisplayStyle.None;
                deleteButton.style.display = DisplayStyle.None;
            }

            // Add click events
            entry.OnSelect += (selectionEntry) =>
            {
                // Selecting any entry, including the loaded one, first asks whether to save the
                // loaded location; the location is loaded only in that command's callback, and the
                // view switches only when loading reports success.
                Action onLoadedSucceeded = () =>
                {
                    m_SideMenuController.OpenMenuItem(LOCATION_VIEW_MENU_NAME);
                };
                // Ask for saving the current location
                WorldBuilder.Core.Commands.AskForSavingLoadedLocationCommand askForSavingLocationCommand = new WorldBuilder.Core.Commands.AskForSavingLoadedLocationCommand(() =>
                {
                    project.TryLoadLocation(location, onLoadedSucceeded);
                });
                askForSavingLocationCommand.Execute();
            };
        }

        /// <summary>
        /// Builds the create tile by hand as a plain Button with the shared entry base class and an
        /// add icon drawn as a centered, non-repeating, contain-fitted background. It is added
        /// after the location entries, so it is always the last tile in the grid.
        /// </summary>
        private void CreateCreateLocationButton(Project project,
            ScrollView scrollView)
        {
            // Create a selection for adding a new location
            Button createLocationButton = new Button();
            scrollView.Add(createLocationButton);
            createLocationButton.AddToClassList(SELECTION_ENTRY_BUTTON_BASE_STYLE_NAME);
            createLocationButton.AddToClassList(CREATE_SELECTION_BUTTON_STYLE_NAME);
            createLocationButton.tooltip = "#LOCATION_MANAGER_CREATE_LOCATION";

            VisualElement iconElement = new VisualElement();
            createLocationButton.Add(iconElement);
            iconElement.AddToClassList(CREATE_SELECTION_BUTTON_ICON_STYLE_NAME);
            iconElement.style.backgroundImage = m_AddIcon;
            iconElement.style.backgroundPositionX = new BackgroundPosition(BackgroundPositionKeyword.Center);
            iconElement.style.backgroundPositionY = new BackgroundPosition(BackgroundPositionKeyword.Center);
            iconElement.style.backgroundRepeat = new BackgroundRepeat(Repeat.NoRepeat, Repeat.NoRepeat);
            iconElement.style.backgroundSize = new BackgroundSize(BackgroundSizeType.Contain);

            createLocationButton.clicked += () => OnCreateLocationButtonClicked(project);
        }

        /// <summary>
        /// Saving is offered before the name popup opens because a successful create ends by
        /// opening the location view.
        /// </summary>
        private void OnCreateLocationButtonClicked(Project project)
        {
            // Ask for saving the current location
            WorldBuilder.Core.Commands.AskForSavingLoadedLocationCommand askForSavingLocationCommand = new WorldBuilder.Core.Commands.AskForSavingLoadedLocationCommand(() =>
            {
                OpenCreateLocationPopup(project);
            });
            askForSavingLocationCommand.Execute();
        }

        private void OpenCreateLocationPopup(Project project)
        {
            // Enter the location name in a popup to create a new one
            string createButtonLabel = "Create";
            var createButton = new PopupButton { type = PopupButtonType.Ok, label = createButtonLabel };
            var cancelButton = new PopupButton { type = PopupButtonType.Delete, label = "Cancel" };
            var buttons = new PopupButton[] { createButton, cancelButton };
            // ShowEmptyPopup returns the content element to fill; the name field is added into it
            // below.
            var popupContent = m_ReferenceProvider.PopupSystem.ShowEmptyPopup("Create Location", buttons);
            var locationNameTextField = CreateLocationNameTextField(popupContent, createButtonLabel);

            // Each edit revalidates the text as a folder name and toggles the Create button, which
            // is found by its label, so this label and the PopupButton's label must stay
            // identical.
            locationNameTextField.RegisterValueChangedCallback((ChangeEvent<string> evt) =>
            {
                var isValid = WorldBuilder.Misc.Validator.IsValidFolderName(evt.newValue);
                SetButtonEnabled(createButtonLabel, isValid);
            });

            createButton.onClick = () =>
            {
                // The entered text is passed as is. Any false result from TryCreateLocation is
                // shown as a duplicate-name error.
                if (!project.TryCreateLocation(locationNameTextField.value))
                {
                    OnLocationWithTheSameNameExists(locationNameTextField.value);
                    return;
                }
                // A Location was created, open it

                // Show the location view
                m_SideMenuController.OpenMenuItem(LOCATION_VIEW_MENU_NAME);
            };
        }

        /// <summary>
        /// Shared by the create and rename handlers for a failed create or rename.
        /// </summary>
        private void OnLocationWithTheSameNameExists(string locationName)
        {
            // A location with this name already exists show an error message
            m_ReferenceProvider.PopupSystem.ShowErrorPopup($"A location with the same name \"{locationName}\" already exists!");
        }

        /// <summary>
        /// Works like the create popup but renames the given location; on success only this page is
        /// rebuilt so the entry shows its new name, and the menu stays where it is.
        /// </summary>
        private void OnEditLocationButtonClicked(Project project, 
            Location location, 
            VisualElement pageRoot)
        {
            // Show popup for entering the new name
            string changeButtonLabel = "Edit";
            var changeButton = new PopupButton { type = PopupButtonType.Change, label = changeButtonLabel };
            var cancelButton = new PopupButton { type = PopupButtonType.Cancel, label = "Cancel" };
            var buttons = new PopupButton[] { changeButton, cancelButton };
            var popupContent = m_ReferenceProvider.PopupSystem.ShowEmptyPopup("Edit Location", buttons);
            var locationNameTextField = CreateLocationNameTextField(popupContent, changeButtonLabel);

            locationNameTextField.RegisterValueChangedCallback((ChangeEvent<string> evt) =>
            {
                var isValid = WorldBuilder.Misc.Validator.IsValidFolderName(evt.newValue);
                SetButtonEnabled(changeButtonLabel, isValid);
            });

            changeButton.onClick = () =>
            {
                if (!project.TryRenameLocation(location, locationNameTextField.value))
                {
                    OnLocationWithTheSameNameExists(locationNameTextField.value);
                    return;
                }

                // A location was renamed, rebuild the page
                BuildPage(true, pageRoot);
            };
        }

        /// <summary>
        /// Wraps the field in a fixed-width transparent container so the create and edit popups get
        /// the same width.
        /// </summary>
        private TextField CreateLocationNameTextField(VisualElement popupContent, string buttonName)
        {
            // Create a text field for entering a new location name
            var textFieldContainer = m_ElementFactory.CreateContainer(popupContent, ContainerStyles.UICanvasBackgroundTransparent);
            textFieldContainer.style.width = CREATE_OR_CHANGE_LOCATION_POPUP_WIDTH;
            var locationNameTextField = m_ElementFactory.CreateTextField(textFieldContainer, "Location Name", TextFieldStyles.BackgroundInContainer);
            return locationNameTextField;
        }

        /// <summary>
        /// Asks for confirmation before deleting. Only the Yes button carries an action: it deletes
        /// the location and rebuilds the page. No has no action of its own.
        /// </summary>
        private void OnDeleteLocationButtonClicked(Project project,
            Location location,
            VisualElement pageRoot)
        {
            // Show Popup to ask for deleting the location
            var yesButton = new PopupButton
            {
                type = PopupButtonType.Delete,
                label = "Yes",
                onClick = () =>
                {
                    project.DeleteLocation(location);
                    // The location was deleted, show the manager again
                    BuildPage(true, pageRoot);
                }
            };
            var noButton = new PopupButton { type = PopupButtonType.Ok, label = "No" };
            var buttons = new PopupButton[] { yesButton, noButton };
            var popupContent = m_ReferenceProvider.PopupSystem.ShowEmptyPopup("Delete Location", buttons);
            m_ElementFactory.CreateLabel(popupContent, $"Do you want to delete the location \"{location.Name}\"?" +
                $"\nThis can't be reverted!", LabelStyles.Information);
            m_ElementFactory.CreateSpaceVertical(popupContent, 20.0f);
        }

        /// <summary>
        /// Finds the popup button by its label text rather than by reference, then enables or
        /// disables it.
        /// </summary>
        private void SetButtonEnabled(string buttonName, bool isEnabled)
        {
            var button = m_ReferenceProvider.PopupSystem.GetButton(buttonName);
            button.SetEnabled(isEnabled);
        }

        /// <summary>
        /// Coroutine that loads thumbnail.png from the project's folder through a web request
        /// process and waits until that process reports it is finished (WaitUntil checks once per
        /// frame). It then creates every entry with the resulting texture as banner and appends the
        /// create tile. If the project has no locations, only the create tile is added.
        /// </summary>
        private IEnumerator CreateEntries(ScrollView scrollView, VisualElement pageRoot)
        {
            // Load first a banner preview
            var project = m_ReferenceProvider.Project as Project;
            var path = Path.Combine(project.Path, "thumbnail.png");
            var bannerLoadingProcess = new DownloadImageWebRequestProcess(null, path, null);
            // Start the process that loads the banner texture
            bannerLoadingProcess.Start();

            // Wait until the process finished
            yield return new WaitUntil(bannerLoadingProcess.IsFinished);

            // Create an entry for every location
            foreach (var location in project.Locations)
            {
                // The same texture instance goes to every entry, so all locations show the project
                // thumbnail.
                CreateLocationEntry(project, location, scrollView, bannerLoadingProcess.ResultTexture, pageRoot);
            }

            // Create the selection button for adding a new location
            CreateCreateLocationButton(project, scrollView);
        }
    }
}
