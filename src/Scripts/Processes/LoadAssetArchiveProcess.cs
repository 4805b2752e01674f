/*
 * Loads every asset named in the export list into memory as a ShallowAsset keyed by guid, for
 * InstantiateSceneObjects to use in shallow mode. It reads the export list JSON and buffers every
 * entry of the outer zip into a MemoryStream keyed by entry name. It also reads the built-in asset
 * list from Resources. Each listed asset whose guid matches a built-in id loads through
 * LoadBuiltInAssetProcess; every other asset has its inner zip unpacked from the buffered streams
 * and passed to LoadAssetFromMemoryStreamProcess. Assets load one after another, each waiting for
 * its subprocess, and model objects are parented under an inactive HiddenParent that the consumer
 * later destroys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Daltavio.Processes;
using Scripts.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins;
using CyvaZo.AssetManagment;
using WorldBuilder.Plugins.Serialization;
using WorldBuilder.Serialization;

namespace Scripts.Processes
{
    public class LoadAssetArchiveProcess : Process
    {
        private readonly string m_AssetArchivePath;
        private readonly string m_AssetExportListPath;
        private readonly string m_VideoExtractionDirectory;

        private const string BUILTIN_ASSET_PROVIDER_NAME = "CyvaZo.AssetManagment.BuiltInAssetsProvider";

        /// <summary>
        /// An inactive root that keeps loaded model objects out of the visible scene. It is created
        /// during ProcessFunc and exposed through HiddenParent so that InstantiateSceneObjects can
        /// destroy it after cloning.
        /// </summary>
        private GameObject m_HiddenParent;

        /// <summary>
        /// Maps each guid string to its loaded asset. The Add calls below throw if the export list
        /// repeats a guid.
        /// </summary>
        public Dictionary<string, ShallowAsset> LoadedAssets { get; private set; }

        public GameObject HiddenParent
        {
            get
            {
                return m_HiddenParent;
            }
        }

        public LoadAssetArchiveProcess(string assetArchivePath, string assetExportListPath, string videoExtractionDirectory) : base("Load Asset Archive")
        {
            m_AssetArchivePath = assetArchivePath;
            m_AssetExportListPath = assetExportListPath;
            m_VideoExtractionDirectory = videoExtractionDirectory;
        }

        protected override IEnumerator ProcessFunc()
        {
            // Created before the file check, so it is an empty dictionary rather than null even
            // when loading stops early.
            LoadedAssets = new Dictionary<string, ShallowAsset>();

            if (!File.Exists(m_AssetExportListPath) || !File.Exists(m_AssetArchivePath))
            {
                Debug.LogError("Asset export list or asset archive file not found.");
                // An early exit leaves LoadedAssets empty and HiddenParent null.
                yield break;
            }

            Debug.Log("Loading asset archive...");
            GameObject objManagerGo = new GameObject("ObjectManager");
            objManagerGo.AddComponent<ObjectManager>();

            //first deserialize the name list
            AssetExportList assetExportList = JsonConvert.DeserializeObject<AssetExportList>(File.ReadAllText(m_AssetExportListPath), JsonSerializationHelper.CreateJsonSerializerSettings());

            List<ShallowAsset> shallowAssets = new List<ShallowAsset>();

            //first create shallow assets
            foreach(AssetExport assetExport in assetExportList.Assets)
            {
                ShallowAsset shallowAsset = new ShallowAsset()
                {
                    Guid = assetExport.Guid,
                    AssetFilename = assetExport.AssetFilename,
                    AssetType = assetExport.AssetType,
                };

                shallowAssets.Add(shallowAsset);
            }

            //load memory streams. these streams are easier to process/handle/prune than a zip archive
            Dictionary<string, MemoryStream> fileMemoryStreams = new Dictionary<string, MemoryStream>();
            // Each entry is read fully into memory and rewound to position 0 so later readers
            // start at the beginning. Keys are entry.Name, the file name without folders, so two
            // entries with the same name in different folders make Add throw.
            using (var archive = ZipFile.OpenRead(m_AssetArchivePath))
            {
                foreach (var entry in archive.Entries)
                {
                    using (var outputStream = entry.Open())
                    {
                        var memoryStream = new MemoryStream();
                        outputStream.CopyTo(memoryStream);
                        memoryStream.Position = 0;

                        fileMemoryStreams.Add(entry.Name, memoryStream);
                    }
                }
            }

            // The built-in list comes from a TextAsset under Resources and is parsed with default
            // serializer settings, not the shared helper settings.
            AssetList builtInAssets = JsonConvert.DeserializeObject<AssetList>(Resources.Load<TextAsset>("BuiltInAssets/BuiltInAssets").text);

            List<AssetMetaData> builtInAssetIds = new List<AssetMetaData>();
            foreach (AssetMetaData builtInAsset in builtInAssets.m_Assets)
            {
                builtInAssetIds.Add(builtInAsset);
            }

            //load shallow assets
            DeserializationReferenceProvider referenceProvider = GameObject.FindObjectOfType<DeserializationReferenceProvider>();

            m_HiddenParent = new GameObject();
            m_HiddenParent.SetActive(false);

            foreach (ShallowAsset shallowAsset in shallowAssets)
            {
                bool isBuiltInAsset = false;

                AssetMetaData assetMetaData = null;

                // A linear, case-sensitive match of Id.ToString() against the export guid string;
                // the first match marks the asset as built in.
                foreach (AssetMetaData assetId in builtInAssetIds)
                {
                    if (assetId.Id.ToString() == shallowAsset.Guid)
                    {
                        isBuiltInAsset = true;
                        assetMetaData = assetId;
                        break;
                    }
                }

                if (isBuiltInAsset)
                {
                    LoadBuiltInAssetProcess loadAssetFromMemoryStreamProcess = new LoadBuiltInAssetProcess(assetMetaData);
                    loadAssetFromMemoryStreamProcess.Start();

                    // Suspends this coroutine each frame until the built-in load finishes, so
                    // assets never load in parallel.
                    yield return new WaitUntil(() => loadAssetFromMemoryStreamProcess.IsFinished());

                    shallowAsset.Object = loadAssetFromMemoryStreamProcess.LoadedObject;

                    if (shallowAsset.AssetType == AssetTypes.Model)
                    {
                        GameObject model = shallowAsset.Object as GameObject;
                        // Errors while reparenting a built-in model are swallowed, and the asset
                        // is still recorded.
                        try
                        {
                            model?.transform.SetParent(m_HiddenParent.transform);
                        }
                        catch
                        { }
                    }

                    LoadedAssets.Add(shallowAsset.Guid, shallowAsset);
                }
                else
                {
                    // The indexer throws KeyNotFoundException when the outer zip has no entry
                    // named after AssetFilename. Disposing the ZipArchive also disposes that
                    // buffered stream, because leaveOpen defaults to false.
                    using (var zipArchive = new ZipArchive(fileMemoryStreams[shallowAsset.AssetFilename]))
                    {
                        var valueZipFileStreams = new Dictionary<string, MemoryStream>();
                        foreach (var entry in zipArchive.Entries)
                        {
                            using (var outputStream = entry.Open())
                            {
                                var memoryStream = new MemoryStream();

                                outputStream.CopyTo(memoryStream);
                                memoryStream.Position = 0;
                                valueZipFileStreams.Add(entry.Name, memoryStream);
                            }
                        }

                        // The loader receives the inner file streams by entry name, the asset type
                        // and the whole shallowAssets list. Because loading follows list order,
                        // earlier entries in that list already have Object set.
                        LoadAssetFromMemoryStreamProcess loadAssetFromMemoryStreamProcess = new LoadAssetFromMemoryStreamProcess(valueZipFileStreams, shallowAsset.AssetType, referenceProvider, shallowAsset.AssetFilename, m_VideoExtractionDirectory, true, shallowAssets);
                        loadAssetFromMemoryStreamProcess.Start();

                        yield return new WaitUntil(() => loadAssetFromMemoryStreamProcess.IsFinished());

                        shallowAsset.Object = loadAssetFromMemoryStreamProcess.LoadedObject;


                        if (shallowAsset.AssetType == AssetTypes.Model)
                        {
                            (shallowAsset.Object as GameObject)?.transform.SetParent(m_HiddenParent.transform);
                        }
                    }

                    LoadedAssets.Add(shallowAsset.Guid, shallowAsset);
                }
            }
        }
    }
}
