using System.Collections.Generic;
using WorldBuilder.AssetManagment;

namespace CyvaZo.AssetManagment
{
    /// <summary>
    /// This class stores all the data that's regarding asset importing, which can be multiple asset
    /// files to import, so we can create setters or otherwise modify this data, for example when importing
    /// multiple files. This class adds a layer of abstraction for storing import specific data.
    /// </summary>
    public class ImportData
    {
        /// <summary>
        /// The type of the new asset.
        /// </summary>
        public AssetTypes AssetType;
        /// <summary>
        /// The name of the asset.
        /// </summary>
        public string Name;
        /// <summary>
        /// The (optional) description of the asset.
        /// </summary>
        public string Description;
        /// <summary>
        /// The (optional) asset icon path.
        /// </summary>
        public string AssetIconPath;
        /// <summary>
        /// A list of thumbnail paths, doesn't have to be used.
        /// </summary>
        public List<string> ThumbnailPaths;
        /// <summary>
        /// The name of the creator.
        /// </summary>
        public string CreatorName;
        /// <summary>
        /// The (optional) icon of the creator/user profile.
        /// </summary>
        public string CreatorIconPath;
        /// <summary>
        /// A link to the creator/user profile.
        /// </summary>
        public string CreatorUrl;
        /// <summary>
        /// The license of the asset.
        /// </summary>
        public string License;
        /// <summary>
        /// The paths to the asset files.
        /// </summary>
        public List<string> AssetPaths;

        public ImportData() { }
        /// <summary>
        /// Copy constructor. Strings are immutable, so copying them is harmless, but ThumbnailPaths
        /// and AssetPaths are lists and are shared by reference, not duplicated.
        /// </summary>
        public ImportData(ImportData other)
        {
            AssetType = other.AssetType;
            Name = other.Name;
            Description = other.Description;
            AssetIconPath = other.AssetIconPath;
            // Both copies now point at the same list, so adding to or removing from it through one
            // copy also changes the other. Assigning a new list to one copy leaves the other
            // unaffected.
            ThumbnailPaths = other.ThumbnailPaths;
            CreatorName = other.CreatorName;
            CreatorIconPath = other.CreatorIconPath;
            CreatorUrl = other.CreatorUrl;
            License = other.License;
            AssetPaths = other.AssetPaths;
        }

        /// <summary>
        /// Stores each argument as given, with no validation. Null or empty values are kept.
        /// </summary>
        public ImportData(AssetTypes assetType, string name, string description, string assetIconPath, List<string> thumbnailPaths, string creatorName, string creatorIconPath, string creatorUrl, string license, List<string> assetPaths)
        {
            AssetType = assetType;
            Name = name;
            Description = description;
            AssetIconPath = assetIconPath;
            ThumbnailPaths = thumbnailPaths;
            CreatorName = creatorName;
            CreatorIconPath = creatorIconPath;
            CreatorUrl = creatorUrl;
            License = license;
            AssetPaths = assetPaths;
        }
    }
}
