/*
 * Runs the project hub: the Setup coroutine waits one frame, finds the popup system, wires every
 * control in the UI document and then hides the root until Show makes it visible. The project list
 * is rebuilt by BindProjectsList from ProjectManager.Projects when a project is added, deleted or
 * edited, or when the hub is shown again after a project exits. Choosing an entry calls
 * ChangeSelectedProject, which stores m_CurrentSelectedProject, the record that the open, edit,
 * delete and file-browser buttons all act on. Leaving the hub toggles a transition class, waits,
 * hides the root, and then loads a project, starts the new-project flow or logs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Daltavio.Nodes;
using Daltavio.Processes;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using WorldBuilder.Core;
using WorldBuilder.Core.Commands;
using WorldBuilder.Core.Nodes;
using WorldBuilder.Core.Processes;
using WorldBuilder.Plugins;
using WorldBuilder.Runtime;
using Process = Daltavio.Processes.Process;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Responsible for first screen -> project hub. Can open and close other projects and visuals the project library.
    /// </summary>
    public class UIProjectsScreenController : MonoBehaviour, IUIProjectsScreenController
    {
        // Project Manager
        // ProjectsManagerController {
        [SerializeField] private UILoadingScreenController m_LoadingScreenController;
        /// <summary>
        /// Root of every element queried below; the whole hub is hidden and shown by switching this
        /// root's display style.
        /// </summary>
        [SerializeField] private UIDocument m_Document;
        [SerializeField] private VisualTreeAsset m_ProjectEntryTemplate;
        [SerializeField] private UIElementFactory m_ElementFactory;
        // }
        [SerializeField] private UnityEvent m_OnNewProject;
        /// <summary>
        /// Shown at setup and whenever a project's thumbnail cannot be loaded.
        /// </summary>
        [SerializeField] private Texture2D m_DefaultThumbnail;
        [SerializeField] private VisualTreeAsset m_EditProjectTemplate;
        [SerializeField] private UILicenseManager m_UILicenseManager;
        [SerializeField] private UIUpdateManager m_UIUpdateManager;

        // Screen Controller

        // ProjectOverviewController {
        private PopupSystem m_PopupSystem = null;
        /// <summary>
        /// Element the scrolling project selection is built inside.
        /// </summary>
        private VisualElement m_ProjectsListContainer = null;

        /// <summary>
        /// Element whose "bottom-side-transition" class is flipped on setup, on each Show and on
        /// each transition away, so these calls must stay paired.
        /// </summary>
        private VisualElement m_ProjectsHUBScreen = null;

        private VisualElement m_SelectedProjectThumbnail = null;
        private Label m_ProjectNameLabel = null;
        private Label m_LastOpenedDateLabel = null;
        private Label m_ProjectDescriptionLabel = null;
        private Button m_OpenInFileBrowserButton = null;
        private Button m_DeleteProjectButton = null;
        private Button m_OpenProjectButton = null;
        private Button m_EditProjectButton = null;
        /// <summary>
        /// Set by ChangeSelectedProject and replaced by the result of a rename; every detail button
        /// reads it when clicked.
        /// </summary>
        private ProjectData m_CurrentSelectedProject;

        /// <summary>
        /// Rebuilt by BindProjectsList; each entry calls ChangeSelectedProject with its own list
        /// index.
        /// </summary>
        private IUISelection m_Selection = null;

        // Overview
        private const string PROJECTS_HUB_SCREEN_NAME = "ProjectsHUBScreen";
        private const string PROFILE_BUTTON_NAME = "ProfileButton";
        private const string ADD_EXISTING_PROJECT_BUTTON_NAME = "LoadButton";
        private const string CREATE_PROJECT_BUTTON_NAME = "CreateProjectButton";
        private const string PROJECTS_LIST_CONTAINER_NAME = "ProjectsListContainer";
        /// <summary>
        /// Entries of the profile dropdown, also reachable through ProfileMenuItems.
        /// </summary>
        private List<DropdownItem> m_ProfileMenuItems = new List<DropdownItem>();

        // Project View
        private const string PROJECT_TITLE_LABEL_NAME = "ProjectTitleLabel";
        private const string LAST_OPEN_DATE_LABEL_NAME = "LastOpenedDateLabel";
        private const string DESCRIPTION_LABEL_NAME = "DescriptionLabel";
        private const string VERSION_LABEL_NAME = "VersionLabel";
        private const string SELECT_PROJECT_BUTTON_NAME = "SelectProjectButton";
        private const string SELECTED_PROJECT_THUMBNAIL_NAME = "SelectedProjectThumbnail";
        private const string EDIT_PROJECT_BUTTON_NAME = "EditDescriptionButton";
        private const string OPEN_PROJECT_BUTTON_NAME = "OpenProjectButton";
        private const string OPEN_IN_FILE_BROWSER_BUTTON_NAME = "OpenInFileBrowserButton";
        private const string DELETE_PROJECT_BUTTON_NAME = "DeleteProjectButton";

        // New Project
        private const string PROJECT_Name_TEXT_FIELD_NAME = "ProjectNameTextField";
        private const string PROJECT_DESCRIPTION_TEXT_FIELD_NAME = "ProjectDescriptionTextField";
        // }

        public List<DropdownItem> ProfileMenuItems
        {
            // Returns the field itself, so other code can add entries before SetupOverview appends
            // the built-in ones.
            get { return m_ProfileMenuItems; }
        }

        /// <summary>
        /// Sets the stuff up properly
        /// </summary>
        public IEnumerator Setup()
        {
            // Yields once, so the popup lookup and element queries run a frame after the coroutine
            // starts.
            yield return null;

            m_PopupSystem = FindObjectOfType<PopupSystem>();

            // Setup UI stuff
            SetupOverview();
            // Root stays hidden until Show is called.
            m_Document.rootVisualElement.style.display = DisplayStyle.None;

            // Callbacks
            ExitProjectCommand.OnExitProjectFinished += () => Show(true);

            m_Document.rootVisualElement.Q<Label>(VERSION_LABEL_NAME).text = Application.version;
        }

        /// <summary>
        /// Makes the hub visible and flips the transition class back; with updateProjectsSelection
        /// the list is rebuilt with the first entry selected.
        /// </summary>
        public void Show(bool updateProjectsSelection = false)
        {
            m_Document.rootVisualElement.style.display = DisplayStyle.Flex;
            m_ProjectsHUBScreen.ToggleInClassList("bottom-side-transition");

            if (updateProjectsSelection)
            {
                BindProjectsList(ProjectManager.Projects);
            }
        }

        private void SetupOverview()
        {
            VisualElement root = m_Document.rootVisualElement;

            // The class is toggled on here, so the first Show flips it off again.
            m_ProjectsHUBScreen = root.Q(PROJECTS_HUB_SCREEN_NAME);
            m_ProjectsHUBScreen.ToggleInClassList("bottom-side-transition");

            Button profileButton = root.Q<Button>(PROFILE_BUTTON_NAME);
            // The dropdown receives the list before the built-in entries are appended below.
            IUIDropdownMenu dropdownMenu = m_ElementFactory.CreateDropdownMenu(profileButton);
            dropdownMenu.AddMenuItemsList(m_ProfileMenuItems);

            // A separator is only inserted when other code has already added entries, keeping
            // those apart from the built-in ones.
            if (m_ProfileMenuItems.Count > 0)
            {
                m_ProfileMenuItems.Add(new DropdownItem(null)); // Separator
            }

            // Link entries open their address through Application.OpenURL.
            DropdownItem portalHopperDropdownItem = new DropdownItem("Portal Hopper", _ => Application.OpenURL("https://www.companion-app.example/"));
            m_ProfileMenuItems.Add(portalHopperDropdownItem);

            DropdownItem portalsUnitedDropdownItem = new DropdownItem("Portals United", _ => Application.OpenURL("https://www.platform.example/"));
            m_ProfileMenuItems.Add(portalsUnitedDropdownItem);

            m_ProfileMenuItems.Add(new DropdownItem(null)); // Separator

            DropdownItem aboutDropdownItem = new DropdownItem("About", _ =>
            {
                // The About popup's only button has an empty click handler.
                PopupButton[] aboutPopupButtons = new PopupButton[]
                {
                    new PopupButton()
                    {
                        label = "Ok",
                        type = PopupButtonType.Primary,
                        onClick = () => { }
                    }
                };
                string aboutText = "World Builder Version " + Application.version;
                m_PopupSystem.ShowPopup("About", aboutText, aboutPopupButtons);
            });
            m_ProfileMenuItems.Add(aboutDropdownItem);

            DropdownItem helpDropdownItem = new DropdownItem("Help", _ => Application.OpenURL("https://www.platform.example/docs/"));
            m_ProfileMenuItems.Add(helpDropdownItem);

            m_ProfileMenuItems.Add(new DropdownItem(null)); // Separator

            DropdownItem licenseManagerItem = new DropdownItem("License Manager", (_) => m_UILicenseManager.Show()); 
            m_ProfileMenuItems.Add(licenseManagerItem);

            m_ProfileMenuItems.Add(new DropdownItem(null)); // Separator

            // Logout runs as a coroutine so the hub transition plays before the login plugins log
            // out.
            DropdownItem logoutDropdownItem = new DropdownItem("Logout", _ => StartCoroutine(TransitionToPostLogoutScreen()));
            m_ProfileMenuItems.Add(logoutDropdownItem);
            m_ProfileMenuItems.Add(new DropdownItem(null)); // Separator

            DropdownItem quitDropdownItem = new DropdownItem("Quit", _ => ApplicationQuitHandler.Handle());
            m_ProfileMenuItems.Add(quitDropdownItem);

            Button addExistingProjectButton = root.Q<Button>(ADD_EXISTING_PROJECT_BUTTON_NAME);
            addExistingProjectButton.clicked += () =>
            {
                // Single-folder picker (multiselect false) starting in the default projects
                // folder; the callback does nothing when the paths array is empty.
                StandaloneFileBrowser.OpenFolderPanelAsync("Open existing project", ProjectManager.DefaultProjectsFolder, false, paths =>
                {
                    if (paths.Length > 0)
                    {
                        // Backslashes become forward slashes so the split below finds the last
                        // folder, e.g. "C:\Work\MyWorld" becomes "C:/Work/MyWorld" and the popup
                        // shows "MyWorld".
                        string path = paths[0].Replace("\\", "/");
                        ProjectManager.AddExistingProject(path);
                        // Rebinding resets the selection to the first entry.
                        BindProjectsList(ProjectManager.Projects);

                        var directoryNames = path.Split("/");
                        string directoryName = directoryNames[directoryNames.Length - 1];

                        string projectText = "Project: \t";
                        string pathText = "Path: \t";

                        m_PopupSystem.ShowOkPopup("Project Added", projectText + "\"" + directoryName + "\"\n" + pathText + "\"" + path + "\"\n\nSuccessfully added.");
                    }
                });
            };

            Button createNewProjectButton = root.Q<Button>(CREATE_PROJECT_BUTTON_NAME);
            createNewProjectButton.clicked += () => { StartCoroutine(TransitionToNewProjectView()); };

            m_SelectedProjectThumbnail = root.Q<VisualElement>(SELECTED_PROJECT_THUMBNAIL_NAME);
            m_SelectedProjectThumbnail.style.backgroundImage = m_DefaultThumbnail;

            m_ProjectNameLabel = root.Q<Label>(PROJECT_TITLE_LABEL_NAME);
            m_LastOpenedDateLabel = root.Q<Label>(LAST_OPEN_DATE_LABEL_NAME);
            m_ProjectDescriptionLabel = root.Q<Label>(DESCRIPTION_LABEL_NAME);
            m_ProjectsListContainer = root.Q<VisualElement>(PROJECTS_LIST_CONTAINER_NAME);

            // Builds the vertical, dark-styled selection list inside the projects container.
            m_Selection = m_ElementFactory.CreateSelection(m_ProjectsListContainer, ScrollViewMode.Vertical, ScrollViewStyles.Dark);

            m_OpenInFileBrowserButton = root.Q<Button>(OPEN_IN_FILE_BROWSER_BUTTON_NAME);
            m_OpenInFileBrowserButton.clicked += () =>
            {
                // With UseShellExecute the project folder path is opened by the operating system's
                // default handler.
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = m_CurrentSelectedProject.path;
                info.UseShellExecute = true;
                System.Diagnostics.Process.Start(info);
            };

            m_DeleteProjectButton = root.Q<Button>(DELETE_PROJECT_BUTTON_NAME);
            m_DeleteProjectButton.clicked += () =>
            {
                // Only "Yes" deletes; it then rebinds the list, which selects the first remaining
                // project.
                PopupButton[] popupButtons = new PopupButton[]
                {
                    new PopupButton()
                    {
                        label = "Yes",
                        type = PopupButtonType.Danger,
                        onClick = () =>
                        {
                            ProjectManager.DeleteProject(m_CurrentSelectedProject);
                            BindProjectsList(ProjectManager.Projects);
                        }
                    },
                    new PopupButton()
                    {
                        label = "Cancel",
                        type = PopupButtonType.Secondary
                    }
                };
                m_PopupSystem.ShowPopup("Delete project", "Do you really want to delete the project with the name \"" + m_CurrentSelectedProject.name + "\"?\nThis can't be undone!", popupButtons);
            };

            m_OpenProjectButton = root.Q<Button>(OPEN_PROJECT_BUTTON_NAME);
            m_OpenProjectButton.clicked += OpenProject;

            m_EditProjectButton = root.Q<Button>(EDIT_PROJECT_BUTTON_NAME);
            m_EditProjectButton.clicked += () =>
            {
                // Create popup
                PopupButton saveButton = new PopupButton();
                saveButton.label = "Save";
                saveButton.type = PopupButtonType.Success;
                PopupButton[] popupButtons = new PopupButton[]
                {
                    saveButton,
                    new PopupButton() { label = "Cancel" }
                };

                // Returns the instantiated template, which is then searched for the name and
                // description fields.
                VisualElement popupElement = m_PopupSystem.ShowTemplatePopup("Edit Project", m_EditProjectTemplate, popupButtons);

                // Bind values and get existing values
                TextField nameTextField = popupElement.Q<TextField>(PROJECT_Name_TEXT_FIELD_NAME);
                // Prefills the fields without raising change events; the description field keeps
                // its template value when no description file exists.
                nameTextField.SetValueWithoutNotify(m_CurrentSelectedProject.name);
                TextField descriptionTextField = popupElement.Q<TextField>(PROJECT_DESCRIPTION_TEXT_FIELD_NAME);
                string descriptionPath = Path.Combine(m_CurrentSelectedProject.path, "description.txt");
                if (File.Exists(descriptionPath))
                {
                    descriptionTextField.SetValueWithoutNotify(File.ReadAllText(descriptionPath));
                }

                // Save renames only when the name changed, writes the description, then rebinds
                // with the edited project selected.
                saveButton.onClick += () =>
                {
                    string newName = nameTextField.text;
                    // Update name
                    if (m_CurrentSelectedProject.name != newName)
                    {
                        // The returned record replaces the current one, so the description is
                        // written under the project's path after the rename.
                        m_CurrentSelectedProject = ProjectManager.RenameProject(m_CurrentSelectedProject, newName);
                        m_ProjectNameLabel.text = newName;
                    }

                    // Update description
                    File.WriteAllText(Path.Combine(m_CurrentSelectedProject.path, "description.txt"), descriptionTextField.text);
                    m_ProjectDescriptionLabel.text = descriptionTextField.text;

                    // Finds the edited project again by path; selectIndex stays -1 if no path
                    // matches.
                    int selectIndex = -1;
                    for (int i = 0; i < ProjectManager.Projects.Count; i++)
                    {
                        if (ProjectManager.Projects[i].path == m_CurrentSelectedProject.path)
                        {
                            selectIndex = i;
                            break;
                        }
                    }

                    BindProjectsList(ProjectManager.Projects, selectIndex);
                };
            };

            BindProjectsList(ProjectManager.Projects);

            //Setup
            m_ElementFactory.CreateHelpButton(m_ProjectsHUBScreen, "world-builder-projects-screen", HelpButtonStyles.Light);
        }

        private void OpenProject()
        {
            // The load process gets the loading screen, the selected project and the scene's
            // ReferenceProvider; the hide transition and the load are started together.
            ReferenceProvider referenceProvider = GameObject.FindAnyObjectByType<ReferenceProvider>();
            LoadProjectProcess process = new LoadProjectProcess(m_LoadingScreenController, m_CurrentSelectedProject, referenceProvider);
            StartCoroutine(TransitionToProjectView());
            process.Start();
        }

        /// <summary>
        /// Clears the selection, adds one entry per project, shows the detail labels and buttons
        /// only when there is at least one project, then selects selectedIndex.
        /// </summary>
        private void BindProjectsList(List<ProjectData> projects, int selectedIndex = 0)
        {
            // Clear old projects
            m_Selection.Clear();

            // Insert new projects
            int i = 0;
            foreach (ProjectData project in projects)
            {
                // Each lambda needs its own copy; capturing i directly would give every entry the
                // final count.
                int id = i; // Copy of i
                m_Selection.Add(project.name, () => ChangeSelectedProject(id));
                i++;
            }

            // After the loop i equals the number of projects.
            m_ProjectNameLabel.visible = (i > 0);
            m_LastOpenedDateLabel.visible = (i > 0);
            m_ProjectDescriptionLabel.visible = (i > 0);

            m_OpenInFileBrowserButton.visible = (i > 0);
            m_DeleteProjectButton.visible = (i > 0);
            m_OpenProjectButton.visible = (i > 0);
            m_EditProjectButton.visible = (i > 0);

            m_Selection.Select(selectedIndex);
        }

        /// <summary>
        /// Returns without changes when there are no projects; any out-of-range index falls back to
        /// the first project, e.g. index 5 with three projects shows project 0.
        /// </summary>
        private void ChangeSelectedProject(int elementIndex)
        {
            if (ProjectManager.Projects.Count == 0)
            {
                UnityEngine.Debug.LogError("Do some stuff here");
                return;
            }

            if (elementIndex < 0 || elementIndex >= ProjectManager.Projects.Count)
            {
                elementIndex = 0;
            }

            m_CurrentSelectedProject = ProjectManager.Projects[elementIndex];

            string thumbnailPath = Path.Combine(m_CurrentSelectedProject.path, "thumbnail.png");
            // The thumbnail is loaded asynchronously from "thumbnail.png" in the project folder,
            // so the labels below are filled before the image arrives.
            DownloadImageWebRequestProcess loadThumbnailProcess = new DownloadImageWebRequestProcess("Load project thumbnail", thumbnailPath);
            loadThumbnailProcess.onFinished += (status) =>
            {
                // Any status other than Completed shows the default thumbnail.
                if (status == Process.ProcessStatus.Completed)
                {
                    m_SelectedProjectThumbnail.style.backgroundImage = loadThumbnailProcess.ResultTexture;
                }
                else
                {
                    m_SelectedProjectThumbnail.style.backgroundImage = m_DefaultThumbnail;
                }
            };
            loadThumbnailProcess.Start();
            
            m_ProjectNameLabel.text = m_CurrentSelectedProject.name;
            // Formatted with DateTime's default ToString, which follows the current culture.
            m_LastOpenedDateLabel.text = m_CurrentSelectedProject.lastChangeDate.ToString();
            string descriptionPath = Path.Combine(m_CurrentSelectedProject.path, "description.txt");
            if (File.Exists(descriptionPath))
            {
                m_ProjectDescriptionLabel.text = File.ReadAllText(descriptionPath);
            }
            else
            {
                m_ProjectDescriptionLabel.text = "No description file found!";
            }
        }

        /// <summary>
        /// If a single exclusive login plugin is found only it logs out; otherwise every login
        /// plugin logs out. Then a new AfterAllLoggedInShowProjectsScreenProcess is started.
        /// </summary>
        private void HandleLogout()
        {
            List<ILogin> loginPlugins = GetLoginPlugins();
            ILogin exclusive = ExlusiveLoginHelper.FindExclusivePlugin(loginPlugins);

            if (exclusive != null)
            {
                exclusive.Logout();
            }
            else
            {
                // Plugins log out in reverse list order.
                for (int i = loginPlugins.Count - 1; i >= 0; i--)
                {
                    loginPlugins[i].Logout();
                }
            }

            AfterAllLoggedInShowProjectsScreenProcess process = new AfterAllLoggedInShowProjectsScreenProcess();
            process.Start();
        }

        private List<ILogin> GetLoginPlugins()
        {
            // Looks up the ReferenceProvider in the scene on every call and asks its plugin
            // provider for all ILogin plugins.
            List<ILogin> plugins = FindObjectOfType<ReferenceProvider>().PluginProvider.GetPlugins<ILogin>();
            return plugins;
        }

        /// <summary>
        /// Order: start the transition, wait 1.5 s, log out, wait 0.2 s, then hide the hub.
        /// </summary>
        private IEnumerator TransitionToPostLogoutScreen()
        {
            m_ProjectsHUBScreen.ToggleInClassList("bottom-side-transition");

            yield return new WaitForSeconds(1.5f);

            HandleLogout();

            yield return new WaitForSeconds(0.2f);

            m_Document.rootVisualElement.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// Waits 1.5 s before hiding; the load process started in OpenProject runs during this
        /// wait.
        /// </summary>
        private IEnumerator TransitionToProjectView()
        {
            m_ProjectsHUBScreen.ToggleInClassList("bottom-side-transition");
            yield return new WaitForSeconds(1.5f);
            m_Document.rootVisualElement.style.display = DisplayStyle.None;
        }

        private IEnumerator TransitionToNewProjectView()
        {
            m_ProjectsHUBScreen.ToggleInClassList("bottom-side-transition");
            yield return new WaitForSeconds(1.5f);
            m_Document.rootVisualElement.style.display = DisplayStyle.None;
            // The new-project event fires only after the hub is hidden; an unassigned event is
            // skipped.
            m_OnNewProject?.Invoke();
        }
    }
}
