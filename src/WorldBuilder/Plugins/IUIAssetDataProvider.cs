using UnityEngine;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.Plugins
{
    /// <summary>Names and icons of the asset types, as the UI shows them (UIAssetDataProvider).</summary>
    public interface IUIAssetDataProvider
    {
        string GetNameLocalizationKeyForAssetType(AssetTypes assetType);
        Texture2D GetIconByAssetType(AssetTypes assetType);
    }
}
