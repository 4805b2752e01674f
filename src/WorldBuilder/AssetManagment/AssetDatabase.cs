/*
 * Holds the assets in one list and answers lookups with linear scans. Awake makes the component
 * Instance, so the last one awakened wins. OnDestroy clears Instance only if it still points here.
 * Adding and removing set the dirty flag, and only SetIsDirty clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    public interface IAssetDatabase
    {
        enum SearchOptions
        {
            None = 0
        }

        void AddAsset(Asset asset);
        void RemoveAsset(Asset asset);
        Asset Search(Guid id);
        List<Asset> Search(List<AssetTypes> assetTypes, string searchTerm = null, List<IAssetsProvider> providers = null, SearchOptions searchOptions = SearchOptions.None);
        bool IsDirty();
        void SetIsDirty(bool isDirty);
    }

    /// <summary>
    /// All assets that the asset providers have added, found by id, or by type (a combination of types matches
    /// each of them), search term (in name and description) and provider. It is dirty after every change.
    /// </summary>
    public class AssetDatabase : MonoBehaviour, IAssetDatabase
    {
        public static AssetDatabase Instance { get; private set; }

        private readonly List<Asset> m_Assets = new List<Asset>();
        private bool m_IsDirty;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        public void AddAsset(Asset asset)
        {
            // A null or repeated asset is ignored and leaves the flag unchanged. Contains compares
            // references, since Asset does not override equality.
            if (asset == null || m_Assets.Contains(asset))
                return;
            m_Assets.Add(asset);
            m_IsDirty = true;
        }

        public void RemoveAsset(Asset asset)
        {
            if (m_Assets.Remove(asset))
                m_IsDirty = true;
        }

        public Asset Search(Guid id)
        {
            // Returns the first asset with a matching id, or null; AddAsset does not enforce
            // unique ids.
            return m_Assets.FirstOrDefault(asset => asset.MetaData.Id == id);
        }

        public List<Asset> Search(List<AssetTypes> assetTypes, string searchTerm = null, List<IAssetsProvider> providers = null, IAssetDatabase.SearchOptions searchOptions = IAssetDatabase.SearchOptions.None)
        {
            // The listed types are OR-ed into one mask. An asset matches if it shares any flag
            // with it, so [Model, Audio] finds both models and audio.
            AssetTypes typeMask = AssetTypes.Unknown;
            if (assetTypes != null)
            {
                foreach (AssetTypes assetType in assetTypes)
                    typeMask |= assetType;
            }

            // The filters are AND-ed. A null type list, a null provider list or an empty term
            // turns its filter off, while an empty provider list matches nothing.
            return m_Assets.Where(asset =>
                (assetTypes == null || (asset.MetaData.AssetType & typeMask) != 0) &&
                (providers == null || providers.Contains(asset.Provider)) &&
                (string.IsNullOrEmpty(searchTerm) || Contains(asset.MetaData.Name, searchTerm) || Contains(asset.MetaData.Description, searchTerm)))
                .ToList();
        }

        public bool IsDirty()
        {
            return m_IsDirty;
        }

        public void SetIsDirty(bool isDirty)
        {
            m_IsDirty = isDirty;
        }

        private static bool Contains(string text, string searchTerm)
        {
            // Case-insensitive ordinal substring test, so a null name or description never
            // matches.
            return text != null && text.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
