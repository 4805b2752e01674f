/*
 * Inspects skybox assets exactly as material assets, since it adds nothing to
 * MaterialAssetInspector and runs the same thumbnail creation and display.
 */
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class SkyboxAssetInspector : MaterialAssetInspector
    {
        public SkyboxAssetInspector(ReferenceProvider referenceProvider, UIAssetDataProvider assetDataProvider, UIAssetInspector assetInspector, UnityEngine.Video.VideoPlayer videoPlayer) : base(referenceProvider, assetDataProvider, assetInspector, videoPlayer)
        {
        }
    }
}
