/*
 * Loads a saved material asset back into a WBMaterial as a stepwise process. It builds the local
 * asset file path from the project and the asset's metadata, then reads the zip entry named after
 * the asset. It decodes that entry to text and deserializes it as JSON with the same converters
 * used when saving. WBMaterial stays null until the process finishes, so read it only after a
 * successful finish.
 */
using Newtonsoft.Json;

using CyvaZo.Scripts.Serialization;

using System.Collections;

using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

using Daltavio.Processes;

namespace CyvaZo.AssetCreation.Helper
{
    public class GetWBMaterialFromWBBFileProcess : Process
    {
        #region vars
        private IReferenceProvider m_ReferenceProvider = null;
        private Asset m_MaterialAsset = null;

        private WBMaterial m_WBMaterial = null;
        public WBMaterial WBMaterial => m_WBMaterial;
        #endregion vars

        #region ctor
        public GetWBMaterialFromWBBFileProcess(IReferenceProvider referenceProvider, Asset materialAsset) : base(null, null)
        {
            m_ReferenceProvider = referenceProvider;
            m_MaterialAsset = materialAsset;
        }
        #endregion ctor

        #region process
        protected override IEnumerator ProcessFunc()
        {
            string path = AssetFileHandler.GenerateAssetFilePath(m_ReferenceProvider.Project, "Local", m_MaterialAsset.MetaData);
            byte[] data = AssetFileHandler.GetDataFromZipFile(path, m_MaterialAsset.MetaData.Name);

            // Each yield hands control back, so the file read, the decode and the deserialize run
            // as separate steps.
            yield return null;

            ChangeProgress(0.5f);

            string dataString = AssetFileHandler.DecodeString(data);

            yield return null;

            m_WBMaterial = JsonConvert.DeserializeObject<WBMaterial>(dataString, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None,
                Converters = { new ColorConverter(), new MaterialConverter(), new WBMaterialConverter() }
            });
        }
        #endregion process
    }
}
