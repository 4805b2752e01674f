using System;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    /// <summary>Names, icons and thumbnails of the assets and asset types for the UI; the per-type data and the types a
    /// placing slot takes are set in the scene.</summary>
    public class UIAssetDataProvider : MonoBehaviour, IUIAssetDataProvider
    {
        /// <summary>
        /// One entry per asset type, set in the scene.
        /// </summary>
        [Serializable]
        public class AssetTypeData
        {
            public AssetTypes AssetType;
            public string NameLocalizationKey;
            public Texture2D IconTexture;
        }

        [SerializeField] private List<AssetTypeData> m_AssetTypeData = new List<AssetTypeData>();
        [SerializeField] private AssetTypes[] m_SlotAllowedAssetTypes = new AssetTypes[0];

        /// <summary>The asset types that can be assigned to a placing slot.</summary>
        public AssetTypes[] SlotAllowedAssetTypes => m_SlotAllowedAssetTypes;

        public AssetTypeData GetAssetTypeData(AssetTypes assetType)
        {
            // The first entry for the type, or null if none; the getters below pass that null on.
            return m_AssetTypeData.Find(x => x.AssetType == assetType);
        }

        public string GetNameLocalizationKeyForAssetType(AssetTypes assetType)
        {
            return GetAssetTypeData(assetType)?.NameLocalizationKey;
        }

        public Texture2D GetIconByAssetType(AssetTypes assetType)
        {
            return GetAssetTypeData(assetType)?.IconTexture;
        }

        /// <summary>The asset's own icon, else the icon of its type.</summary>
        public Texture2D GetIconForAsset(Asset asset)
        {
            return asset.MetaData.Icon != null ? asset.MetaData.Icon : GetIconByAssetType(asset.MetaData.AssetType);
        }

        /// <summary>The asset's thumbnails; null if it has none.</summary>
        public List<Thumbnail> GetThumbnailsForAsset(Asset asset)
        {
            List<Thumbnail> thumbnails = asset.MetaData.Thumbnails;
            // An empty list is returned as null, so callers check for null only.
            return thumbnails != null && thumbnails.Count > 0 ? thumbnails : null;
        }

        public Texture2D GetThumbnailTexture(Asset asset)
        {
            return GetThumbnailTexture(asset, out _);
        }

        /// <summary>The asset's first texture thumbnail, else its icon (wasIconLoaded says which); null without an asset.</summary>
        public Texture2D GetThumbnailTexture(Asset asset, out bool wasIconLoaded)
        {
            // Stays true when there is no asset or when the icon is used.
            wasIconLoaded = true;
            if (asset == null)
                return null;

            // Only the first thumbnail of texture type is tried.
            Thumbnail thumbnail = GetThumbnailsForAsset(asset)?.Find(x => x.Type == Thumbnail.ThumbnailType.Texture);
            Texture2D texture = thumbnail?.GetTextureThumbnail();
            // Falls back to the icon, which is itself null when neither the asset nor its type has
            // one.
            if (texture == null)
                return GetIconForAsset(asset);

            wasIconLoaded = false;
            return texture;
        }
    }
}
