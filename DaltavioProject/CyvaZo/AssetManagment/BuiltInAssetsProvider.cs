/*
 * At setup, reads a JSON text resource that lists built-in asset metadata and registers one Asset
 * per entry in the shared asset database. Each Asset is paired with a LoadBuiltInAssetProcess
 * built from the same entry. Refresh is empty, so the list is read only during setup.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

namespace CyvaZo.AssetManagment
{
    public class BuiltInAssetsProvider : PluginBase, IAssetsProvider
    {
        #region Plugin Overides

        public override PluginFeatureFlags Features => PluginFeatureFlags.Setup;

        public override void CreateSetupProcess()
        {
            base.CreateSetupProcess();
            LoadAssetData();
        }

        #endregion




        #region IAssetProvider


        public void Refresh()
        {

        }

        #endregion



        [System.Serializable]
        public class AssetList
        {
            public List<AssetMetaData> m_Assets;

            public AssetList(List<AssetMetaData> assets) 
            {
                this.m_Assets = assets;
            }
        }

        private void LoadAssetData() 
        {
            var textAsset = Resources.Load<TextAsset>("BuiltInAssets/BuiltInAssets");

            // A missing resource ends setup quietly, with no built-in assets registered.
            if (textAsset == null)
                return;

            AssetList deserializedAssetList = JsonConvert.DeserializeObject<AssetList>(textAsset.text);
           
            foreach (AssetMetaData asset in deserializedAssetList.m_Assets)
            {
                // Each entry becomes an Asset owned by this provider. It takes its URL from the
                // entry's origin and carries a load process for that same metadata.
                Asset newAsset = new Asset
                (
                    this,
                    asset,
                    asset.Origin.WbbUrl, 
                    null, 
                    null, 
                    null, 
                    new LoadBuiltInAssetProcess(asset)
                );

                ReferenceProvider.AssetDatabase.AddAsset(newAsset);
            }
        }
    }
}
