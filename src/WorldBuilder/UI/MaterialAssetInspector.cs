/*
 * Shows a loaded material asset through its thumbnails. When the data provider has no thumbnails
 * for the asset, it first makes a single-colour thumbnail from the material. A created thumbnail
 * is added to the asset's metadata, written to its meta file, and marks the asset database as
 * dirty.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class MaterialAssetInspector : AssetInspectorBase
    {
        public MaterialAssetInspector(ReferenceProvider referenceProvider, UIAssetDataProvider assetDataProvider, UIAssetInspector assetInspector, UnityEngine.Video.VideoPlayer videoPlayer) : base(referenceProvider, assetDataProvider, assetInspector, videoPlayer)
        {
        }

        public override void Show(Asset asset)
        {
            if (!asset.IsLoaded) { return; }

            if (m_InspectorWindow == null) { m_InspectorWindow = CreateInspectorWindow(asset.MetaData.Name); }

            RemoveContentAndDataLabel();
            if (m_AssetDataProvider.GetThumbnailsForAsset(asset) == null) { AddSingleColorThumbnail(asset); }
            AddThumbnailsToContents(asset);
            ShowContentAndDataLabel(asset);
        }

        private void AddSingleColorThumbnail(Asset asset)
        {
            // If the creator returns null, nothing is added, saved or marked dirty.
            var thumbnail = ThumbnailCreator.CreateSingleColorThumbnailFromMaterial(asset.GetObject() as Material);
            if (thumbnail != null)
            {
                asset.MetaData.AddThumbnail(thumbnail);

                string metafilePath = AssetMetaFileHandler.GenerateAssetMetaFilePath(m_ReferenceProvider.Project, m_ReferenceProvider.Project.AssetPath, asset.MetaData);
                // Any existing meta file is removed before saving. The thumbnail was already added
                // to the metadata, so the saved file contains it.
                if (File.Exists(metafilePath)) { File.Delete(metafilePath); }
                AssetMetaFileHandler.Save(metafilePath, asset.MetaData);

                m_ReferenceProvider.AssetDatabase.SetIsDirty(true);
            }
        }
    }
}
