/*
 * Builds the asset archive as a standalone process from an asset export list already written to
 * disk. ProcessFunc reads and parses the list with the shared JSON settings, deletes any existing
 * archive at the target path, then writes each asset's local file as an entry named by its file
 * name. A missing export list is logged and the process ends without creating an archive.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;
using Daltavio.Processes;
using Scripts.Serialization;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Plugins.Serialization;

namespace WorldBuilder.Core.Processes
{
    public class SaveAssetArchiveProcess : Process
    {
        private readonly string m_AssetArchiveFilePath;
        private readonly string m_AssetExportListFilePath;
        
        private const string BUILTIN_ASSET_PROVIDER_NAME = "CyvaZo.AssetManagment.BuiltInAssetsProvider";
        
        /// <summary>
        /// The base process is given a label that includes the archive path.
        /// </summary>
        public SaveAssetArchiveProcess(string assetArchiveFilePath, string assetExportListFilePath) : base("Serialize Asset Archive to: " + assetArchiveFilePath)
        {
            m_AssetArchiveFilePath = assetArchiveFilePath;
            m_AssetExportListFilePath = assetExportListFilePath;
        }
        
        protected override IEnumerator ProcessFunc()
        {
            if (!File.Exists(m_AssetExportListFilePath))
            {
                Debug.LogError("Asset Export List file not found at path: " + m_AssetExportListFilePath);
                yield break;
            }

            string assetExportListJsonText = File.ReadAllText(m_AssetExportListFilePath);
            AssetExportList assetExportList = JsonConvert.DeserializeObject<AssetExportList>(assetExportListJsonText,
                    JsonSerializationHelper.CreateJsonSerializerSettings());

            // A previous archive is deleted so that ZipArchiveMode.Create starts from an empty
            // file.
            if (File.Exists(m_AssetArchiveFilePath))
            {
                Debug.LogWarning($"Asset archive file already exists and will be overwritten at path: {m_AssetArchiveFilePath}");
                File.Delete(m_AssetArchiveFilePath);
            }

            using (ZipArchive zipArchive = ZipFile.Open(m_AssetArchiveFilePath, ZipArchiveMode.Create))
            {
                AddAssetsToLocationFile(assetExportList, zipArchive);
            }

            Debug.Log("Saved Asset Archive file: " + m_AssetArchiveFilePath);
            
            // One frame is yielded after the archive is closed and logged.
            yield return null;
        }
        
        /// <summary>
        /// Applies the same rules as LocationSerializer.AddAssetsToLocationFile. Unknown ids,
        /// assets without a local path and built-in provider assets are skipped, and Guid.Parse
        /// throws on a malformed id.
        /// </summary>
        private void AddAssetsToLocationFile(AssetExportList assetExportList, ZipArchive zipArchive)
        {
            foreach (AssetExport assetExport in assetExportList.Assets)
            {
                Asset asset = AssetDatabase.Instance.Search(Guid.Parse(assetExport.Guid));
                if(asset == null)
                    continue;
                
                if(string.IsNullOrEmpty(asset.LocalAssetPath))
                    continue;
                
                if(asset.Provider.Name() == BUILTIN_ASSET_PROVIDER_NAME)
                    continue;

                ZipArchiveEntry zipEntry = zipArchive.CreateEntry(Path.GetFileName(asset.LocalAssetPath));
                using (MemoryStream origFileMemoryStream = new MemoryStream(File.ReadAllBytes(asset.LocalAssetPath)))
                using (Stream writer = zipEntry.Open())
                    origFileMemoryStream.CopyTo(writer);
            }
        }
    }
}
