/*
 * Builds the editor sidebar: Setup registers the page items with the MenuController, adds a
 * test-mode button and wires the exit-project button, then opens the location view and reports it
 * through a SideBarCommand. The page controllers supply the callbacks the menu calls when their
 * item is opened, closed or built. Start subscribes to the reference provider's location-loaded
 * event, so each newly loaded location clears the logic runner's loaded flag and reopens the
 * location view.
 */
using System.Linq;
using Daltavio.Nodes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using WorldBuilder.Core.Commands;
using WorldBuilder.Nodes;
using WorldBuilder.Core.Nodes;
using WorldBuilder.Plugins;
using WorldBuilder.Signals;
using WorldBuilder.Runtime;
using WorldBuilder.Utils;
using WorldBuilder.Core;

namespace WorldBuilder.UI
{
    public class UISideBarController : MonoBehaviour
    {
        [Header("General References")]
        [SerializeField]
        private UIDocument m_HUDDocument;
        [SerializeField]
        private PopupSystem m_PopupSystem;
        [SerializeField]
        private MenuController m_MenuController;


        /// <summary>
        /// Activated once an exit is confirmed.
        /// </summary>
        [SerializeField]
        private GameObject m_HudBlockerGameObject;
        /// <summary>
        /// Template instantiated for each button built by CreateButton.
        /// </summary>
        [SerializeField]
        private VisualTreeAsset m_MenuButtonTemplate;
        [SerializeField]
        private IconProvider m_IconProvider;
        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;
        [SerializeField]
        private LogicRunner m_LogicRunner;


        [Header("Page References")]
        [SerializeField]
        private UISettingsMenuController m_SettingsMenuController;
        [SerializeField]
        private UIWorldMenuController m_WorldMenuController;
        [SerializeField]
        private UILocationManagerController m_LocationManagerController;
        [SerializeField]
        private UIAssetManagerController m_AssetManagerController;
        [SerializeField]
        private UILocationViewController m_LocationViewController;
        [SerializeField]
        private UISignalsManagerController m_SignalsManagerController;
        [SerializeField]
        private UILogicEditorController m_LogicEditorController;


        [Header("Page Templates")]
        [SerializeField]
        private VisualTreeAsset m_LocationViewTemplate;

        private const string EXIT_PROJECT_BUTTON_NAME = "ExitProjectButton";

        /// <summary>
        /// Must match the element name in the HUD document exactly as spelled here.
        /// </summary>
        private const string SIDEBAR_MENU_CONTAINER_NAME = "SidbarMenuContainer";
        private const string LOCATION_VIEW_ITEM_NAME = "LocationView";

        public MenuController MenuController { get { return m_MenuController; } }

        private void Start()
        {
            // Every location the reference provider reports as loaded triggers OnLocationLoaded.
            m_ReferenceProvider.OnLocationLoaded += OnLocationLoaded;
        }

        public void Setup()
        {
            // Page Ordering is important!
            // Settings Menu
            m_MenuController.RegisterEmptyMenuItem(
                "Settings",
                null,
                "Settings",
                null,
                "#SIDEBAR_SETTINGS",
                m_SettingsMenuController.OnMenuOpenClose);

            // AddSpace is used with its default gap here and with 40 below.
            m_MenuController.AddSpace();
            VisualElement containerRoot = m_HUDDocument.rootVisualElement.Q<VisualElement>(SIDEBAR_MENU_CONTAINER_NAME);

            // Added directly to the sidebar container, not registered with the menu controller;
            // each click builds and executes a fresh ToggleTestModeCommand with this controller
            // and the settings menu controller.
            Button testButton = CreateButton(containerRoot, "Enter Test Mode", "", "Play", "#SIDEBAR_ENTER_TEST_MODE");
            testButton.clicked += () =>
            {
                ToggleTestModeCommand toggleTestModeCommand = new ToggleTestModeCommand(this, m_SettingsMenuController);
                toggleTestModeCommand.Execute();
            };

            // World Menu
            m_MenuController.RegisterEmptyMenuItem(
                "WorldMenu",
                null,
                "World",
                null,
                "#SIDEBAR_WORLD_MENU",
                m_WorldMenuController.BuildPage);

            // Location Manager
            m_MenuController.RegisterEmptyMenuItem(
                "LocationManager",
                null,
                "LocationManager",
                null,
                "#SIDEBAR_LOCATION_MANAGER",
                m_LocationManagerController.BuildPage);

            // Asset Manager
            m_MenuController.RegisterEmptyMenuItem(
                "AssetManager",
                null,
                "Assets",
                null,
                "#SIDEBAR_ASSET_MANAGER",
                m_AssetManagerController.BuildPage);

            // Space
            m_MenuController.AddSpace(40f);


            // Location View
            m_MenuController.RegisterMenuItem(
                LOCATION_VIEW_ITEM_NAME,
                null,
                "Location",
                "#SIDEBAR_LOCATION_VIEW",
                "LocationViewContentArea",
                m_LocationViewTemplate,
                m_LocationViewController.OnMenuOpenClose);

            // Signals
            m_MenuController.RegisterEmptyMenuItem(
                "SignalsManager",
                null,
                "Events",
                null,
                "#SIDEBAR_SIGNALS_MANAGER",
                m_SignalsManagerController.BuildPage);

            // Logic
            m_MenuController.RegisterEmptyMenuItem(
                "Logic",
                null,
                "Logic",
                "LocationViewContentArea",
                "#SIDEBAR_LOGIC",
                m_LogicEditorController.BuildPage);

            m_MenuController.AddSpace();
            // The exit button already exists in the HUD document and is only given a tooltip and a
            // click handler here.
            Button exitButton = m_HUDDocument.rootVisualElement.Q<Button>(EXIT_PROJECT_BUTTON_NAME);
            exitButton.tooltip = "#SIDEBAR_EXIT";
            exitButton.clicked += () =>
            {
                // Exits only when confirmed; ExitProjectCommand raises OnExitProjectFinished,
                // which the projects hub uses to show itself and rebind its list.
                m_PopupSystem.ShowYesNoPopup("Quit project", "Do you really want to quit this project?\nUnsaved progress will be lost", () =>
                {
                    ExitProjectCommand exitProjectCommand = new ExitProjectCommand();
                    exitProjectCommand.Execute();
                    m_HudBlockerGameObject.SetActive(true);
                });
            };

            // open menu item on start
            m_MenuController.OpenMenuItem(LOCATION_VIEW_ITEM_NAME);
            // After opening the location view, a SideBarCommand naming that item is executed.
            SideBarCommand notifySideBarCommand = new SideBarCommand(LOCATION_VIEW_ITEM_NAME);
            notifySideBarCommand.Execute();
        }

        /// <summary>
        /// Lets other code open a page by the name it was registered with.
        /// </summary>
        public void OpenMenuItem(string name)
        {
            m_MenuController.OpenMenuItem(name);
        }

        /// <summary>
        /// Creates a side-bar-menu-button
        /// </summary>
        /// <param name="parent">Button gets added to</param>
        private Button CreateButton(VisualElement parent, string name, string buttonLabel, string icon, string tooltip)
        {
            // Takes the first Button in the instantiated template; the icon goes on the button's
            // first child only when an icon name is given and a child exists, and the button is
            // added to parent only when parent is not null.
            TemplateContainer buttonRoot = m_MenuButtonTemplate.Instantiate();
            Button button = buttonRoot.Q<Button>();

            button.name = name;
            button.text = buttonLabel;
            button.tooltip = tooltip;

            if (!string.IsNullOrEmpty(icon) && button.childCount > 0)
            {
                VisualElement iconVisualElement = button.Children().First();
                if (iconVisualElement != null)
                {
                    iconVisualElement.style.backgroundImage = new StyleBackground(m_IconProvider.GetIconSpriteByName(icon));
                }
            }

            parent?.Add(button);
            return button;
        }

        private void OnLocationLoaded(WorldBuilder.Core.ILocation location)
        {
            // The flag is cleared before the location view reopens for the new location.
            m_LogicRunner.SetHasCurrentLocationLogicFileBeenLoaded(false);
            m_MenuController.OpenMenuItem(LOCATION_VIEW_ITEM_NAME);
        }
    }
}
