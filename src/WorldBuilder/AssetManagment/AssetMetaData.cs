/*
 * Newtonsoft.Json writes and reads these classes through their private fields. Textures live in
 * ignored Texture2D fields and appear in the JSON only as base64 PNG strings. Before writing, the
 * OnSerializing hooks encode the current icon and creator icon into those strings. After reading,
 * LoadIconAndThumbnails must be called to turn the strings back into textures, or Icon and
 * CreatorIcon stay null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// Describes an asset: id, type, name, description, icon, thumbnails and origin. It is the content of the
    /// asset's meta file (.wbm) and of the built-in asset list; textures are kept there as PNG data.
    /// </summary>
    public class AssetMetaData
    {
        [JsonProperty("Id")] private Guid m_Id;
        [JsonProperty("AssetType")] private AssetTypes m_AssetType;
        [JsonProperty("Name")] private string m_Name;
        [JsonProperty("Description")] private string m_Description;
        [JsonProperty("Icon")] private string m_IconData;
        [JsonProperty("Thumbnails")] private List<Thumbnail> m_Thumbnails;
        /// <summary>
        /// Set so that Origin is usable on a new object. JSON that holds a null Origin replaces it
        /// with null, which is why LoadIconAndThumbnails reaches it through ?.
        /// </summary>
        [JsonProperty("Origin")] private AssetOrigin m_Origin = new AssetOrigin();

        [JsonIgnore] private Texture2D m_Icon;

        [JsonIgnore] public Guid Id => m_Id;
        [JsonIgnore] public AssetTypes AssetType => m_AssetType;
        [JsonIgnore] public string Name => m_Name;
        [JsonIgnore] public string Description => m_Description;
        [JsonIgnore] public Texture2D Icon => m_Icon;
        [JsonIgnore] public List<Thumbnail> Thumbnails => m_Thumbnails;
        [JsonIgnore] public AssetOrigin Origin => m_Origin;

        /// <summary>
        /// Replaces every value, except that an omitted origin keeps the current one. Clearing
        /// m_IconData drops the old icon's PNG string, so a null icon is written as no icon, while
        /// a given icon is encoded afresh on the next save.
        /// </summary>
        public void ChangeValues(Guid id, AssetTypes assetType, string name, string description, Texture2D icon = null, List<Thumbnail> thumbnails = null, AssetOrigin origin = null)
        {
            m_Id = id;
            m_AssetType = assetType;
            m_Name = name;
            m_Description = description;
            m_Icon = icon;
            m_IconData = null;
            m_Thumbnails = thumbnails;
            if (origin != null)
                m_Origin = origin;
        }

        public void ChangeName(string name)
        {
            m_Name = name;
        }

        public void ChangeDescription(string description)
        {
            m_Description = description;
        }

        public void SetAssetType(AssetTypes assetType)
        {
            m_AssetType = assetType;
        }

        public void AddThumbnail(Thumbnail thumbnail)
        {
            // Thumbnails may be null after ChangeValues or after reading JSON without them, so the
            // list is made on first use.
            if (m_Thumbnails == null)
                m_Thumbnails = new List<Thumbnail>();
            m_Thumbnails.Add(thumbnail);
        }

        /// <summary>Creates the icon, thumbnail and creator icon textures from the data read from the meta file.</summary>
        public void LoadIconAndThumbnails()
        {
            // Needs the strings read from the file. On an object filled through ChangeValues,
            // m_IconData is null, so this call clears the icon.
            m_Icon = DecodeTexture(m_IconData);
            if (m_Thumbnails != null)
            {
                foreach (Thumbnail thumbnail in m_Thumbnails)
                    thumbnail.LoadTexture();
            }
            m_Origin?.LoadCreatorIcon();
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // A null icon leaves m_IconData as it is, so an icon read from the file but never
            // decoded is still written back.
            if (m_Icon != null)
                m_IconData = EncodeTexture(m_Icon);
        }

        internal static string EncodeTexture(Texture2D texture)
        {
            return texture == null ? null : Convert.ToBase64String(texture.EncodeToPNG());
        }

        /// <summary>
        /// A null or empty string gives no texture, and a string that isn't base64 makes
        /// Convert.FromBase64String throw. The 1x1 size is only a start, since LoadImage resizes
        /// the texture to the decoded image.
        /// </summary>
        internal static Texture2D DecodeTexture(string data)
        {
            if (string.IsNullOrEmpty(data))
                return null;
            Texture2D texture = new Texture2D(1, 1);
            texture.LoadImage(Convert.FromBase64String(data));
            return texture;
        }
    }

    /// <summary>Who made an asset, where it comes from and under which licence.</summary>
    public class AssetOrigin
    {
        [JsonProperty("SourceType")] private AssetSourceTypes m_SourceType;
        [JsonProperty("Creator")] private string m_Creator;
        [JsonProperty("CreatorIcon")] private string m_CreatorIconData;
        [JsonProperty("CreatorUrl")] private string m_CreatorUrl;
        [JsonProperty("SourceAssetUrl")] private string m_SourceAssetUrl;
        [JsonProperty("WbbUrl")] private string m_WbbUrl;
        [JsonProperty("License")] private string m_License;

        [JsonIgnore] private Texture2D m_CreatorIcon;

        [JsonIgnore] public AssetSourceTypes SourceType => m_SourceType;
        [JsonIgnore] public string Creator => m_Creator;
        [JsonIgnore] public Texture2D CreatorIcon => m_CreatorIcon;
        [JsonIgnore] public string CreatorUrl => m_CreatorUrl;
        [JsonIgnore] public string SourceAssetUrl => m_SourceAssetUrl;
        /// <summary>Where the asset file is loaded from (for built-in assets: its Resources path).</summary>
        [JsonIgnore] public string WbbUrl => m_WbbUrl;
        [JsonIgnore] public string License => m_License;

        /// <summary>
        /// Like AssetMetaData.ChangeValues, this clears the stored creator icon string, so the
        /// given icon, or none, is what the next save writes.
        /// </summary>
        public void ChangeValues(AssetSourceTypes sourceType, string creatorName, Texture2D creatorIcon, string creatorUrl, string sourceAssetUrl, string downloadSource, string licenseName)
        {
            m_SourceType = sourceType;
            m_Creator = creatorName;
            m_CreatorIcon = creatorIcon;
            m_CreatorIconData = null;
            m_CreatorUrl = creatorUrl;
            m_SourceAssetUrl = sourceAssetUrl;
            m_WbbUrl = downloadSource;
            m_License = licenseName;
        }

        internal void LoadCreatorIcon()
        {
            m_CreatorIcon = AssetMetaData.DecodeTexture(m_CreatorIconData);
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            if (m_CreatorIcon != null)
                m_CreatorIconData = AssetMetaData.EncodeTexture(m_CreatorIcon);
        }
    }
}
