using System.IO;
using Newtonsoft.Json;
using Scripts.Serialization;

namespace WorldBuilder.Core
{
    /// <summary>A location of a project: a folder below the project's Locations folder.
    /// LocationData.json names the location's other files (entities, asset export list, asset archive, logic).</summary>
    public class Location : ILocation
    {
        public const string LOCATION_DATA_FILE_NAME = "LocationData.json";

        private string m_LocationPath;
        private LocationData m_LocationData;

        public string Name => LocationFolderName;
        /// <summary>
        /// Path.GetFileName returns an empty name if the location path ends in a separator.
        /// </summary>
        public string LocationFolderName => Path.GetFileName(m_LocationPath);
        public string LocationPath => m_LocationPath;
        public LocationData LocationData => m_LocationData;

        public string LocationDataFile => Path.Combine(m_LocationPath, LOCATION_DATA_FILE_NAME);
        /// <summary>
        /// These paths read m_LocationData each time, so they follow SetLocationData; e.g. folder
        /// Locations/Forest with default data gives Locations/Forest/Location.json.
        /// </summary>
        public string LocationFile => Path.Combine(m_LocationPath, m_LocationData.LocationFile);
        public string AssetExportListFile => Path.Combine(m_LocationPath, m_LocationData.AssetExportListFile);
        public string LocationAssetArchiveFile => Path.Combine(m_LocationPath, m_LocationData.AssetArchiveFile);
        public string LocationLogicFile => Path.Combine(m_LocationPath, m_LocationData.LocationLogicFile);
        public string LogicPath => LocationLogicFile;

        public Location(string locationPath)
        {
            m_LocationPath = locationPath;
            // A folder without LocationData.json gets default data, so it still has all the
            // default file names.
            m_LocationData = File.Exists(LocationDataFile)
                ? JsonConvert.DeserializeObject<LocationData>(File.ReadAllText(LocationDataFile), JsonSerializationHelper.CreateJsonSerializerSettings())
                : new LocationData();
        }

        /// <summary>
        /// Changes the data in memory only; nothing is written to LocationDataFile here.
        /// </summary>
        public void SetLocationData(LocationData locationData)
        {
            m_LocationData = locationData;
        }
    }
}
