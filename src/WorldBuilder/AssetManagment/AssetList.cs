using System.Collections.Generic;

namespace WorldBuilder.AssetManagment
{
    /// <summary>The list of built-in assets (Resources/BuiltInAssets/BuiltInAssets), as the location loaders read it.</summary>
    [System.Serializable]
    public class AssetList
    {
        public List<AssetMetaData> m_Assets;

        /// <summary>
        /// Keeps the given list itself, so later changes to it show here.
        /// </summary>
        public AssetList(List<AssetMetaData> assets)
        {
            this.m_Assets = assets;
        }
    }
}
