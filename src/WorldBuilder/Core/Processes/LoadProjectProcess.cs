/*
 * Loads a project for editing while driving a loading screen. It checks the folder, reads the
 * project settings and builder settings, creates the Project and makes it current, then loads one
 * location through a LoadLocationProcess and waits for it. Each stage updates the screen label and
 * pauses. When the screen has reported finished, any wizards listed in the builder settings are
 * handed to a WizzardRunner found in the scene.
 */
using UnityEngine;
using Daltavio.Processes;
using WorldBuilder.UI;
using System.IO;
using WorldBuilder.Core;
using WorldBuilder.Core.Wizards;
using WorldBuilder.Plugins;
using Scripts.Processes;
using System.Collections;
using WorldBuilder.Settings;
using WorldBuilder.Core.Commands;
using WorldBuilder.Core.Utils;

namespace WorldBuilder.Core.Processes
{
    public class LoadProjectProcess : Process
    {
        /// <summary>
        /// Pause after each label change. A successful load pauses six times (3 s), or seven (3.5
        /// s) when a location is loaded.
        /// </summary>
        private const float STEP_DURATION = 0.5f;
        /// <summary>
        /// Longer pause that keeps a failure message on screen before LoadingFailed is reported.
        /// </summary>
        private const float ERROR_WAIT_DURATION = 2f;

        private UILoadingScreenController m_ScreenController;
        private ProjectData m_Data;
        private IReferenceProvider m_ReferenceProvider;

        public LoadProjectProcess (UILoadingScreenController screenController, ProjectData data, IReferenceProvider referenceProvider) : base($"Load project:\n{data.name}")
        {
            m_ScreenController = screenController;
            m_Data = data;
            m_ReferenceProvider = referenceProvider;
        }

        protected override IEnumerator ProcessFunc ()
        {
            m_ScreenController.StartLoading();
            m_ScreenController.ChangeLoadingLabel($"Check if project path exists:\n{m_Data.path}");

            yield return new WaitForSeconds(STEP_DURATION);
            // A missing folder ends the process as failed before any settings are read, so no
            // Project is created or made current.
            if (!Directory.Exists(m_Data.path))
            {
                m_Status = ProcessStatus.Faild;

                string faildMessage = $"Project path does not exist:\n{m_Data.path}";
                m_ScreenController.ChangeLoadingLabel(faildMessage);
                yield return new WaitForSeconds(ERROR_WAIT_DURATION);
                m_ScreenController.LoadingFailed(faildMessage);
                yield break;
            }
            
            m_ScreenController.ChangeLoadingLabel($"Project path exists\n{m_Data.path}");

            yield return new WaitForSeconds(STEP_DURATION);
            string projectSettingsPath = Path.Combine(m_Data.path, "projectSettings.json");
            m_ScreenController.ChangeLoadingLabel($"Try to load project settings file at path:\n{projectSettingsPath}");

            yield return new WaitForSeconds(STEP_DURATION);

            SettingsSystem settings = new SettingsSystem();
            settings.Load(projectSettingsPath);
            yield return null;

            string builderProjectSettingsPath = Path.Combine(m_Data.path, "builderProjectSettings.json");
            m_ScreenController.ChangeLoadingLabel($"Try to load builder project settings file at path:\n{builderProjectSettingsPath}");

            yield return new WaitForSeconds(STEP_DURATION);
            BuilderProjectSettings builderProjectSettings = null;
            // If the builder settings file can't be loaded, a default instance takes its place, so
            // later reads of BuilderProjectSettings always find an object.
            if (!FileHelper.TryLoadJson<BuilderProjectSettings>(builderProjectSettingsPath, ref builderProjectSettings))
            {
                builderProjectSettings = new BuilderProjectSettings();
            }
            yield return null;

            m_ScreenController.ChangeLoadingLabel("Create project instance");
            yield return new WaitForSeconds(STEP_DURATION);
         
            Project project = new Project(m_Data.path, settings, builderProjectSettings);
            // The project becomes current before its location loads, so it stays current even if
            // that load fails.
            ProjectManager.SetCurrentProject(project);
            yield return null;

            string locationToLoadName = GetLocationToLoadName(project);

            // An empty name means the project has no location to open; the scene step is skipped
            // and loading goes straight to finishing.
            if (!string.IsNullOrEmpty(locationToLoadName))
            {
                m_ScreenController.ChangeLoadingLabel("Load scene");
                yield return new WaitForSeconds(STEP_DURATION);
                
                Location locationToLoad = project.GetLocationByName(locationToLoadName);

                // Built from the location's data, scene, export list, archive and logic files,
                // with the two flags passed as false and true.
                var loadLocationProcess = new LoadLocationProcess(m_ReferenceProvider.LoadProcessHooks, locationToLoad.LocationDataFile, locationToLoad.LocationFile, locationToLoad.AssetExportListFile, locationToLoad.LocationAssetArchiveFile, locationToLoad.LocationLogicFile, false, true);
                loadLocationProcess.Start();

                // Suspends this coroutine until the child process reports finished, whatever its
                // outcome.
                yield return new WaitUntil(loadLocationProcess.IsFinished);

                if (loadLocationProcess.Status == ProcessStatus.Faild)
                {
                    m_Status = ProcessStatus.Faild;

                    string faildMessage = $"Failed to load world:\n{locationToLoad.LocationPath}";
                    m_ScreenController.ChangeLoadingLabel(faildMessage);
                    yield return new WaitForSeconds(ERROR_WAIT_DURATION);
                    m_ScreenController.LoadingFailed(faildMessage);
                }
                else if (loadLocationProcess.Status == ProcessStatus.Finished)
                {
                    // The current location changes only on success, and the loaded data is then
                    // attached to it.
                    LocationManager.ChangeCurrentLocation(locationToLoad);
                    locationToLoad.SetLocationData(loadLocationProcess.LocationDataResult);
                }
            }

            m_ScreenController.ChangeLoadingLabel("Finish loading project");
            yield return new WaitForSeconds(STEP_DURATION);

            m_ScreenController.LoadingFinished();

            // Wizards run only when the array is non-null and non-empty and a WizzardRunner exists
            // in the scene.
            if (project.BuilderProjectSettings.WizardsToRunAtOpen != null && project.BuilderProjectSettings.WizardsToRunAtOpen.Length > 0)
            {
                WizzardRunner runner = GameObject.FindAnyObjectByType<WizzardRunner>();
                if (runner != null)
                {
                    // The callback passed to RunWizards executes an ExitProjectCommand.
                    runner.RunWizards(project.BuilderProjectSettings.WizardsToRunAtOpen, delegate
                    {
                        new ExitProjectCommand().Execute();
                    });
                }
            }
        }

        /// <summary>
        /// Returns the last opened location's name if a location with that name still exists, else
        /// the first entry in Locations, else "". Example: LastOpenLocation "Harbor" with locations
        /// [Forest, Desert] gives "Forest", and a project with no locations gives "".
        /// </summary>
        private string GetLocationToLoadName (Project project)
        {
            string nameToLoad = "";

            if (!string.IsNullOrEmpty(project.BuilderProjectSettings.LastOpenLocation))
            {
                // Check if location exists
                if (project.GetLocationByName(project.BuilderProjectSettings.LastOpenLocation) != null)
                {
                    nameToLoad = project.BuilderProjectSettings.LastOpenLocation;
                }
            }

            // If no last open or location with specified name does not exist
            // Load first location
            if (string.IsNullOrEmpty(nameToLoad))
            {
                if (project.Locations.Count > 0)
                {
                    nameToLoad = project.Locations[0].Name;
                }
            }

            return nameToLoad;
        }
    }
}
