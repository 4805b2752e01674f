using System.Collections;
using System.IO;
using UnityEngine;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// Loads an asset from its file in the project (a zip of the asset's files). A script asset is a folder:
    /// its object is the folder's path.
    /// </summary>
    public class LoadLocalAssetProcess : LoadAssetProcessBase
    {
        private readonly IReferenceProvider m_ReferenceProvider;

        public LoadLocalAssetProcess(AssetMetaData metaData, IReferenceProvider referenceProvider) : base(metaData)
        {
            m_ReferenceProvider = referenceProvider;
        }

        protected override IEnumerator ProcessFunc()
        {
            // A script asset is a folder. Its path is the loaded object, and nothing is read.
            string path = m_Asset.LocalAssetPath;
            if (Directory.Exists(path))
            {
                m_LoadedObject = path;
                yield break;
            }

            // A missing asset file fails the process.
            if (!File.Exists(path))
            {
                Debug.LogError("Asset file not found: " + path);
                m_Status = ProcessStatus.Faild;
                yield break;
            }

            // Videos go to a cache folder named after the asset id, so videos of different assets
            // don't overwrite each other.
            string videoDirectory = Path.Combine(Application.temporaryCachePath, m_Asset.MetaData.Id.ToString());
            // A null importer makes LoadObject use a new AssetImport.
            yield return LoadObject(ReadAssetFile(path), m_Asset.MetaData.AssetType, m_ReferenceProvider?.AssetImporter, videoDirectory);
            ChangeProgress(1f);
        }
    }
}
