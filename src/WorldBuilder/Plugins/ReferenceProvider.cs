/*
 * Exposes the application's systems, UI controllers and load/save hooks through
 * IReferenceProvider, so callers depend on interfaces rather than on scene objects. Its references
 * come from three sources: fields assigned in the Unity inspector, objects created with the
 * component, and systems injected through the Set methods. The injected systems stay null until
 * their Set methods are called. Project and LoadedLocation read the static managers on each
 * access, and Start relays the managers' load events as instance events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorldBuilder.Core;
using WorldBuilder.Core.Commands;
using WorldBuilder.Core.Localization;
using WorldBuilder.Core.Wizards;
using WorldBuilder.AssetManagment;
using WorldBuilder.Editor;
using WorldBuilder.Hopper;
using WorldBuilder.Licensing;
using WorldBuilder.Parameter;
using WorldBuilder.Plugins.Themes;
using WorldBuilder.Plugins.UI;
using WorldBuilder.Settings;
using WorldBuilder.UI;
using Scripts.Interfaces.References;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.Plugins
{
    public class ReferenceProvider : MonoBehaviour, IReferenceProvider
    {
        /// <summary>
        /// Raised from the static ProjectManager and LocationManager events once Start has
        /// subscribed; loads that happen before Start are not relayed.
        /// </summary>
        public event Action<IProject> OnProjectLoaded;
        public event Action<ILocation> OnLocationLoaded;

        public LoadProcessHooks LoadProcessHooks => m_LoadProcessHooks;
        public SaveProcessHooks SaveProcessHooks => m_SaveProcessHooks;
        public ISettingsSystem BuilderSettings => m_BuilderSettings;
        public IParameterSystem GlobalParameters => m_GlobalParameters;
        public ILocalizationSystem LocalizationSystem => m_LocalizationSystem;
        public IPluginProvider PluginProvider => m_PluginProvider;
        /// <summary>
        /// Not cached: each read returns the manager's current value, so it follows later project
        /// and location changes.
        /// </summary>
        public IProject Project => ProjectManager.CurrentProject;
        public ILocation LoadedLocation => LocationManager.CurrentLocation;
        public IAssetDatabase AssetDatabase => m_AssetDatabase;
        public IAssetImporter AssetImporter => m_AssetImporter;
        public IMouseHandler MouseHandler => m_MouseHandler;
        public IWorldEditor WorldEditor => m_WorldEditor;
        public ICommandMapper CommandMapper => m_CommandMapper;
        public IHopperReference HopperReference => m_HopperReference;
        /// <summary>
        /// The dictionary is mutable and returned by reference, so all callers share and can change
        /// the same entries.
        /// </summary>
        public Dictionary<string, string> HopperParameters => m_HopperParameters;
        public IPlacingManager PlacingManager => m_PlacingManager;
        public ILicenseManager LicenseManager => m_LicenseManager;
        public IWizardRunner WizardRunner => m_WizzardRunner;
        public Transform HiddenVisualObjectsParent => m_HiddenVisualObjectsParent;
        public IHopperReference HopperRef { get; }

        public IUIThemeLoader ThemeLoader => m_ThemeLoader;
        public IIconProvider IconProvider => m_IconProvider;
        public IUIElementFactory ElementFactory => m_ElementFactory;
        public IUIProgressScreen ProgressScreen => m_ProgressScreen;
        public IUIAnimator UIAnimator => m_UIAnimator;
        public IPopupSystem PopupSystem => m_PopupSystem;
        public IMenu MainMenu => m_MainMenuController;
        public ISubMenu SettingsMenu => m_SettingsMenuController;
        public ISubMenu WorldMenu => m_WorldMenuController;
        public IUIProjectsScreenController ProjectsScreenController => m_ProjectsScreenController;
        public IUICreateProjectScreenController CreateProjectScreenController => m_CreateProjectScreenController;
        public IUIAssetManagerController AssetManagerController => m_AssetManagerController;
        public IUIExportPageController ExportPageController => m_ExportPageController;
        public IUIInspectorController InspectorController => m_InspectorController;
        public IUIAssetDataProvider AssetDataProvider => m_AssetDataProvider;
        public ICursorController CursorController => m_CursorController;
        public ICameraController CameraController => m_CameraController;
        /// <summary>
        /// Evaluated on every access. LINQ First throws InvalidOperationException if the document
        /// root has no children, so the UIDocument must already have its content built.
        /// </summary>
        public VisualElement StartUIRoot => m_StartUIDocument.rootVisualElement.Children().First();
        public VisualElement HUD_UIRoot => m_HUD_UIDocument.rootVisualElement.Children().First();
        public ILocationViewToolbar LocationViewToolbar => m_LocationViewToolbar;
        /// <summary>
        /// The reference resolution comes from the start document's panel settings only; the HUD
        /// document's settings are not consulted.
        /// </summary>
        public Vector2Int ReferenceResolution => m_StartUIDocument.panelSettings.referenceResolution;

        /// <summary>
        /// These are created with the component, so their getters never return null, unlike the
        /// injected systems below.
        /// </summary>
        private Dictionary<string, string> m_HopperParameters = new Dictionary<string, string>();
        private LoadProcessHooks m_LoadProcessHooks = new LoadProcessHooks();
        private SaveProcessHooks m_SaveProcessHooks = new SaveProcessHooks();
        /// <summary>
        /// Injected after the component exists through the Set methods; until then the matching
        /// properties return null.
        /// </summary>
        private ISettingsSystem m_BuilderSettings;
        private IParameterSystem m_GlobalParameters;
        private ILocalizationSystem m_LocalizationSystem;
        private IAssetImporter m_AssetImporter = new AssetImport();
        private PluginProvider m_PluginProvider;

        /// <summary>
        /// Scene references assigned in the Unity inspector. An unassigned one makes its property
        /// return null, and the Header attributes only group fields in the inspector.
        /// </summary>
        [Header("Systems")]
        [SerializeField] private AssetDatabase m_AssetDatabase;
        [SerializeField] private Transform m_HiddenVisualObjectsParent;
        [SerializeField] private MouseHandler m_MouseHandler;
        [SerializeField] private WorldEditor m_WorldEditor;
        [SerializeField] private CommandMapper m_CommandMapper;
        [SerializeField] private WorldBuilderHopperReference m_HopperReference;
        [SerializeField] private WizzardRunner m_WizzardRunner;
        [SerializeField] private PlacingManager m_PlacingManager;
        [SerializeField] private LicenseManager m_LicenseManager;

        [Header("UI")]
        [SerializeField] private UICustomThemeLoader m_ThemeLoader;
        [SerializeField] private IconProvider m_IconProvider;
        [SerializeField] private UIElementFactory m_ElementFactory;
        [SerializeField] private UIAnimator m_UIAnimator;
        [SerializeField] private PopupSystem m_PopupSystem;
        [SerializeField] private UIProgressScreen m_ProgressScreen;
        [SerializeField] private MenuController m_MainMenuController;
        [SerializeField] private UISettingsMenuController m_SettingsMenuController;
        [SerializeField] private UIWorldMenuController m_WorldMenuController;
        [SerializeField] private UIDocument m_StartUIDocument;
        [SerializeField] private UIDocument m_HUD_UIDocument;
        [SerializeField] private UIProjectsScreenController m_ProjectsScreenController;
        [SerializeField] private UICreateProjectScreenController m_CreateProjectScreenController;
        [SerializeField] private UIAssetManagerController m_AssetManagerController;
        [SerializeField] private UIExportPageController m_ExportPageController;
        [SerializeField] private UIInspectorController m_InspectorController;
        [SerializeField] private UIAssetDataProvider m_AssetDataProvider;
        [SerializeField] private UITopToolBar m_LocationViewToolbar;

        [SerializeField] private CursorController m_CursorController;
        [SerializeField] private CameraController m_CameraController;

        /// <summary>
        /// The setters take concrete types but store them behind interfaces, and they accept null
        /// without checks, which clears the reference.
        /// </summary>
        public void SetBuilderSettingsSystem(SettingsSystem builderSettings)
        {
            m_BuilderSettings = builderSettings;
        }

        public void SetGlobalParameterSystem(ParameterSystem globalParameters)
        {
            m_GlobalParameters = globalParameters;
        }

        public void SetLocalizationSystem(LocalizationSystem localizationSystem)
        {
            m_LocalizationSystem = localizationSystem;
        }

        public void SetPluginProvider(PluginProvider pluginProvider)
        {
            m_PluginProvider = pluginProvider;
        }

        /// <summary>
        /// Unity calls Start once, before the component's first frame update, so relaying begins
        /// only from then.
        /// </summary>
        private void Start()
        {
            ProjectManager.OnProjectLoaded += ProjectLoaded;
            LocationManager.OnLocationLoaded += LocationLoaded;
        }

        private void ProjectLoaded(IProject project)
        {
            // The null-conditional invoke skips raising when no one has subscribed, so a load with
            // no listeners is not an error.
            OnProjectLoaded?.Invoke(project);
        }

        private void LocationLoaded(ILocation location)
        {
            OnLocationLoaded?.Invoke(location);
        }
    }
}
