using System.Collections.Generic;
using Newtonsoft.Json;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.Plugins.Serialization
{
    /// <summary>The assets a location uses: the content of its asset export list file.</summary>
    public class AssetExportList
    {
        [JsonProperty] public List<AssetExport> Assets = new List<AssetExport>();
    }

    /// <summary>One asset of a location: its id, its type and the name of its file in the location's asset archive.</summary>
    public class AssetExport
    {
        /// <summary>
        /// Newtonsoft uses these field names as JSON keys, so renaming one changes the file format.
        /// </summary>
        [JsonProperty] public string Guid;
        [JsonProperty] public string AssetFilename;
        /// <summary>
        /// Without a StringEnumConverter the enum is stored as its number, so reordering AssetTypes
        /// changes what stored files mean.
        /// </summary>
        [JsonProperty] public AssetTypes AssetType;
    }

    /// <summary>An asset loaded from a location's asset archive, outside the asset database.</summary>
    public class ShallowAsset
    {
        public string Guid;
        public string AssetFilename;
        public AssetTypes AssetType;
        public object Object;
    }
}
