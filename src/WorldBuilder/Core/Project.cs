using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daltavio.Processes;
using Newtonsoft.Json;
using Scripts.Processes;
using Scripts.Serialization;
using UnityEngine;
using WorldBuilder.Plugins;
using WorldBuilder.Publishing;
using WorldBuilder.Settings;
using IOPath = System.IO.Path;

namespace WorldBuilder.Core
{
    /// <summary>An open project: its folder, settings, locations, exports and publishing targets.</summary>
    public class Project : IProject
    {
        #region Consts
        /// <summary>
        /// Folder and file names inside the project folder. Changing them breaks finding the data
        /// of existing projects.
        /// </summary>
        public const string LOCATIONS_FOLDER_NAME = "Locations";
        public const string ASSETS_FOLDER_NAME = "Assets";
        public const string TEST_FOLDER_NAME = "Test";
        private const string EXPORTS_FILE_NAME = "exports.json";
        private const string PUBLISHING_TARGETS_FILE_NAME = "publishingTargets.json";
        #endregion

        #region Members
        private string m_Path;
        private SettingsSystem m_ProjectSettings;
        private BuilderProjectSettings m_BuilderProjectSettings;
        private List<Location> m_Locations;
        private List<Export> m_Exports;
        private List<PublishingTarget> m_PublishingTargets;
        private bool m_AreExportsDirty;
        private bool m_ArePublishingTargetsDirty;
        #endregion

        #region Properties
        /// <summary>
        /// Taken from the last segment of the folder path, so only a folder rename changes it.
        /// </summary>
        public string Name => new DirectoryInfo(m_Path).Name;
        public string Path => m_Path;
        public string AssetPath => IOPath.Combine(m_Path, ASSETS_FOLDER_NAME);
        public string TestPath => IOPath.Combine(m_Path, TEST_FOLDER_NAME);
        public string BuilderProjectSettingsFileName => BuilderProjectSettings.FILE_NAME;
        public ISettingsSystem ProjectSettings => m_ProjectSettings;
        public BuilderProjectSettings BuilderProjectSettings => m_BuilderProjectSettings;
        public List<Location> Locations => m_Locations;
        public IEnumerable<ILocation> ILocations => m_Locations;
        public List<Export> Exports => m_Exports;
        public List<PublishingTarget> PublishingTargets => m_PublishingTargets;
        public bool AreExportsDirty => m_AreExportsDirty;
        public bool ArePublishingTargetsDirty => m_ArePublishingTargetsDirty;
        #endregion

        public Project(string path, SettingsSystem projectSettings, BuilderProjectSettings builderSettings)
        {
            m_Path = path;
            m_ProjectSettings = projectSettings;
            m_BuilderProjectSettings = builderSettings;

            string locationsPath = IOPath.Combine(m_Path, LOCATIONS_FOLDER_NAME);
            // Each sub-folder of Locations is one location, sorted by path so the fallback first
            // location is stable. A missing folder gives an empty list.
            m_Locations = Directory.Exists(locationsPath)
                ? Directory.GetDirectories(locationsPath).OrderBy(x => x).Select(x => new Location(x)).ToList()
                : new List<Location>();

            // A missing exports or publishing targets file gives an empty list. The lists are read
            // only here and written on each change.
            m_Exports = LoadList<Export>(EXPORTS_FILE_NAME);
            m_PublishingTargets = LoadList<PublishingTarget>(PUBLISHING_TARGETS_FILE_NAME);
        }

        #region Locations
        /// <summary>
        /// Null when no location has this name. Names are compared exactly, so the case must match.
        /// </summary>
        public Location GetLocationByName(string name)
        {
            return m_Locations.Find(x => x.Name == name);
        }

        /// <summary>Loads the location (scene, data, objects, assets, logic) and makes it the current one; onLoaded runs once it
        /// is. A location that fails to load leaves the current one as it is.</summary>
        public void TryLoadLocation(Location location, Action onLoaded)
        {
            // Needs a ReferenceProvider in the scene for the load hooks.
            ReferenceProvider referenceProvider = UnityEngine.Object.FindAnyObjectByType<ReferenceProvider>();
            LoadLocationProcess process = new LoadLocationProcess(referenceProvider.LoadProcessHooks, location.LocationDataFile, location.LocationFile,
                location.AssetExportListFile, location.LocationAssetArchiveFile, location.LocationLogicFile, false, true);
            process.onFinished += status =>
            {
                // Only Success counts. Any other status leaves LastOpenLocation and the current
                // location unchanged, and onLoaded is not called.
                if (status != Process.ProcessStatus.Success)
                {
                    Debug.LogError("Failed to load the location " + location.Name);
                    return;
                }

                // Changed in memory only; it is written to disk with the next SavePlacingSlots.
                m_BuilderProjectSettings.LastOpenLocation = location.Name;
                LocationManager.ChangeCurrentLocation(location);
                location.SetLocationData(process.LocationDataResult);
                onLoaded?.Invoke();
            };
            process.Start();
        }

        /// <summary>Creates an empty location and loads it; false if a location with this name exists.</summary>
        public bool TryCreateLocation(string name)
        {
            string locationPath = IOPath.Combine(m_Path, LOCATIONS_FOLDER_NAME, name);
            // Both checks are needed because a folder can exist on disk without being in the list,
            // for example one created after the project was opened.
            if (GetLocationByName(name) != null || Directory.Exists(locationPath))
            {
                return false;
            }

            Directory.CreateDirectory(locationPath);
            // The data file is written before the Location is built from the folder.
            WriteLocationData(locationPath, new LocationData { LocationName = name });

            Location location = new Location(locationPath);
            m_Locations.Add(location);
            // Loading runs asynchronously: true means the location was created, not that it has
            // loaded.
            TryLoadLocation(location, null);
            return true;
        }

        /// <summary>Renames the location (its folder and the name in its data); false if a location with the new name exists.</summary>
        public bool TryRenameLocation(Location location, string newName)
        {
            string newPath = IOPath.Combine(IOPath.GetDirectoryName(location.LocationPath), newName);
            if (GetLocationByName(newName) != null || Directory.Exists(newPath))
            {
                return false;
            }

            // The folder is moved first and the new name then written into its data file. The old
            // Location object is replaced in the list, not updated.
            Directory.Move(location.LocationPath, newPath);
            Location renamedLocation = new Location(newPath);
            renamedLocation.LocationData.LocationName = newName;
            WriteLocationData(newPath, renamedLocation.LocationData);
            m_Locations[m_Locations.IndexOf(location)] = renamedLocation;
            return true;
        }

        public void DeleteLocation(Location location)
        {
            // Deletes the folder and everything in it. The current location is not changed here.
            Directory.Delete(location.LocationPath, true);
            m_Locations.Remove(location);
        }

        private static void WriteLocationData(string locationPath, LocationData locationData)
        {
            File.WriteAllText(IOPath.Combine(locationPath, Location.LOCATION_DATA_FILE_NAME), JsonConvert.SerializeObject(locationData, Formatting.Indented, JsonSerializationHelper.CreateJsonSerializerSettings()));
        }
        #endregion

        #region Builder project settings
        /// <summary>Writes the placing slot choices (held in the builder project settings) to the project folder.</summary>
        public void SavePlacingSlots()
        {
            SaveBuilderProjectSettings();
        }

        private void SaveBuilderProjectSettings()
        {
            // Written with JsonUtility, so Unity's field rules apply, unlike the Newtonsoft lists
            // below.
            File.WriteAllText(IOPath.Combine(m_Path, BuilderProjectSettingsFileName), JsonUtility.ToJson(m_BuilderProjectSettings));
        }
        #endregion

        #region Exports
        /// <summary>
        /// Every change saves the whole list at once and sets the dirty flag. The flag is cleared
        /// only through SetAreExportsDirty.
        /// </summary>
        public void AddExport(Export export)
        {
            m_Exports.Add(export);
            SaveList(EXPORTS_FILE_NAME, m_Exports);
            m_AreExportsDirty = true;
        }

        public void DeleteExport(Export export)
        {
            if (Directory.Exists(export.ExportPath))
            {
                Directory.Delete(export.ExportPath, true);
            }
            m_Exports.Remove(export);
            SaveList(EXPORTS_FILE_NAME, m_Exports);
            m_AreExportsDirty = true;
        }

        public void SetAreExportsDirty(bool isDirty)
        {
            m_AreExportsDirty = isDirty;
        }
        #endregion

        #region Publishing targets
        /// <summary>
        /// Saving sets ArePublishingTargetsDirty; only SetArePublishingTargetsDirty clears it.
        /// </summary>
        public void AddPublishingTarget(PublishingTarget publishingTarget)
        {
            m_PublishingTargets.Add(publishingTarget);
            SavePublishingTargetList();
        }

        public void DeletePublishingTarget(PublishingTarget publishingTarget)
        {
            m_PublishingTargets.Remove(publishingTarget);
            SavePublishingTargetList();
        }

        public void SavePublishingTargetList()
        {
            SaveList(PUBLISHING_TARGETS_FILE_NAME, m_PublishingTargets);
            m_ArePublishingTargetsDirty = true;
        }

        public void SetArePublishingTargetsDirty(bool isDirty)
        {
            m_ArePublishingTargetsDirty = isDirty;
        }
        #endregion

        #region Lists
        // Publishing targets are subclasses from the plugins, so the lists keep their type names.
        private static readonly JsonSerializerSettings m_ListSerializerSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private List<T> LoadList<T>(string fileName)
        {
            string filePath = IOPath.Combine(m_Path, fileName);
            return File.Exists(filePath)
                ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(filePath), m_ListSerializerSettings)
                : new List<T>();
        }

        private void SaveList<T>(string fileName, List<T> list)
        {
            File.WriteAllText(IOPath.Combine(m_Path, fileName), JsonConvert.SerializeObject(list, Formatting.Indented, m_ListSerializerSettings));
        }
        #endregion
    }
}
