using System.Collections.Generic;
using Newtonsoft.Json;
using WorldBuilder.Signals;

namespace WorldBuilder.Core
{
    /// <summary>
    /// The data of a location (LocationData.json): its name, the names of its files, skybox, sun, start point,
    /// ambient audio and its signals.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LocationData
    {
        [JsonProperty("LocationName")] public string LocationName { get; set; } = "";

        /// <summary>
        /// Json.NET keeps these initial values when a key is absent, so a file missing these keys
        /// still gets the default names.
        /// </summary>
        [JsonProperty("LocationFile")] public string LocationFile { get; set; } = "Location.json";
        [JsonProperty("AssetExportListFile")] public string AssetExportListFile { get; set; } = "AssetExportList.json";
        [JsonProperty("AssetArchiveFile")] public string AssetArchiveFile { get; set; } = "AssetArchive.zip";
        [JsonProperty("LocationLogicFile")] public string LocationLogicFile { get; set; } = "Logic.wbl";

        /// <summary>
        /// Empty means no skybox; both load paths and SerializeLocation skip it then.
        /// </summary>
        [JsonProperty("SkyboxAssetId")] public string SkyboxAssetId { get; set; } = "";
        [JsonProperty("SunData")] public SunData SunData { get; set; } = new SunData();
        [JsonProperty("StartPointData")] public StartPointData StartPointData { get; set; } = new StartPointData();
        [JsonProperty("AmbientAudioData")] public AmbientAudioData AmbientAudioData { get; set; } = new AmbientAudioData();

        /// <summary>
        /// Type names let each SignalBase subclass read back as its own type.
        /// </summary>
        [JsonProperty("Signals", ItemTypeNameHandling = TypeNameHandling.Auto)] public List<SignalBase> Signals { get; set; } = new List<SignalBase>();
    }
}
