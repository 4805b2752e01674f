using System.Collections;
using System.Collections.Generic;
using System.IO;
using WorldBuilder.Plugins.Serialization;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// Loads an asset of a location's asset archive from the files of its asset file, held in memory.
    /// Videos are written to the video extraction directory; with shallow assets, a material finds its texture among them.
    /// </summary>
    public class LoadAssetFromMemoryStreamProcess : LoadAssetProcessBase
    {
        private readonly Dictionary<string, MemoryStream> m_Files;
        private readonly AssetTypes m_AssetType;
        private readonly DeserializationReferenceProvider m_ReferenceProvider;
        private readonly string m_VideoExtractionDirectory;
        private readonly bool m_UseShallowAssets;
        private readonly List<ShallowAsset> m_ShallowAssets;

        /// <summary>
        /// base(null) gives the process the name "Load asset " and an asset with no meta data until
        /// SetAsset is called.
        /// </summary>
        public LoadAssetFromMemoryStreamProcess(Dictionary<string, MemoryStream> files, AssetTypes assetType, DeserializationReferenceProvider referenceProvider, string assetFilename, string videoExtractionDirectory, bool useShallowAssets = false, List<ShallowAsset> shallowAssets = null)
            : base(null)
        {
            m_Files = files;
            m_AssetType = assetType;
            m_ReferenceProvider = referenceProvider;
            m_VideoExtractionDirectory = videoExtractionDirectory;
            m_UseShallowAssets = useShallowAssets;
            m_ShallowAssets = shallowAssets;
        }

        protected override IEnumerator ProcessFunc()
        {
            // A null importer makes LoadObject use a new AssetImport.
            IAssetImporter importer = m_ReferenceProvider != null ? m_ReferenceProvider.AssetImporter : null;
            // Without shallow assets, null is passed and a material looks its texture up in the
            // asset database. With them, a missing list becomes an empty one, so the texture is
            // never looked up there.
            yield return LoadObject(m_Files, m_AssetType, importer, m_VideoExtractionDirectory, m_UseShallowAssets ? m_ShallowAssets ?? new List<ShallowAsset>() : null);
            // Progress is set only once loading has finished.
            ChangeProgress(1f);
        }
    }
}
