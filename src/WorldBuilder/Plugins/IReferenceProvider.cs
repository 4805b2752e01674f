using System;
using System.Collections.Generic;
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
    /// <summary>The systems of the program, as the plugins, commands and controllers reach them (implemented by ReferenceProvider).</summary>
    public interface IReferenceProvider
    {
        event Action<IProject> OnProjectLoaded;
        event Action<ILocation> OnLocationLoaded;

        LoadProcessHooks LoadProcessHooks { get; }
        SaveProcessHooks SaveProcessHooks { get; }
        ISettingsSystem BuilderSettings { get; }
        IParameterSystem GlobalParameters { get; }
        ILocalizationSystem LocalizationSystem { get; }
        /// <summary>
        /// Plugins get the IPluginProvider view, which has no StartSetupProcesses or
        /// GetPluginByType of the concrete PluginProvider.
        /// </summary>
        IPluginProvider PluginProvider { get; }
        IProject Project { get; }
        IAssetDatabase AssetDatabase { get; }
        IAssetImporter AssetImporter { get; }
        ILocation LoadedLocation { get; }
        IMouseHandler MouseHandler { get; }
        IWorldEditor WorldEditor { get; }
        ICommandMapper CommandMapper { get; }
        IHopperReference HopperReference { get; }
        Dictionary<string, string> HopperParameters { get; }
        IPlacingManager PlacingManager { get; }
        ILicenseManager LicenseManager { get; }
        IWizardRunner WizardRunner { get; }
        Transform HiddenVisualObjectsParent { get; }
        IHopperReference HopperRef { get; }

        IUIThemeLoader ThemeLoader { get; }
        IUIElementFactory ElementFactory { get; }
        IUIProgressScreen ProgressScreen { get; }
        IIconProvider IconProvider { get; }
        IUIAnimator UIAnimator { get; }
        IPopupSystem PopupSystem { get; }
        IMenu MainMenu { get; }
        ISubMenu SettingsMenu { get; }
        ISubMenu WorldMenu { get; }
        IUIProjectsScreenController ProjectsScreenController { get; }
        IUICreateProjectScreenController CreateProjectScreenController { get; }
        IUIAssetManagerController AssetManagerController { get; }
        IUIExportPageController ExportPageController { get; }
        IUIInspectorController InspectorController { get; }
        IUIAssetDataProvider AssetDataProvider { get; }
        ICursorController CursorController { get; }
        ICameraController CameraController { get; }
        VisualElement StartUIRoot { get; }
        VisualElement HUD_UIRoot { get; }
        ILocationViewToolbar LocationViewToolbar { get; }
        Vector2Int ReferenceResolution { get; }

        /// <summary>
        /// The setters take the concrete classes while the getters hand out interfaces, so only
        /// these implementations can be installed through them.
        /// </summary>
        void SetBuilderSettingsSystem(SettingsSystem builderSettings);
        void SetGlobalParameterSystem(ParameterSystem globalParameters);
        void SetLocalizationSystem(LocalizationSystem localizationSystem);
        void SetPluginProvider(PluginProvider pluginProvider);
    }
}
