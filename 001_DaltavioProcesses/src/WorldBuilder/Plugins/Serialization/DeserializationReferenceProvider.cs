using UnityEngine;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.Plugins.Serialization
{
    /// <summary>
    /// The reference provider of a scene that loads a location from its files (found with FindObjectOfType).
    /// It hands the asset loaders the asset importer; LocationSerializer also hands it to the logic as an
    /// IReferenceProvider, which it becomes by deriving from ReferenceProvider once that builds (issue 7).
    /// </summary>
    public class DeserializationReferenceProvider : MonoBehaviour
    {
        private readonly IAssetImporter m_AssetImporter = new AssetImport();

        public IAssetImporter AssetImporter => m_AssetImporter;
    }
}
