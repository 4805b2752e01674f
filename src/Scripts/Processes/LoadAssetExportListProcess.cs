using Newtonsoft.Json;
using Daltavio.Helpers;
using Daltavio.Processes;
using Scripts.Serialization;
using System.Collections;
using System.IO;
using UnityEngine;
using WorldBuilder.Plugins.Serialization;

namespace Scripts.Processes
{
    /// <summary>
    /// Reads the asset export list JSON into AssetExportList using the shared serializer settings.
    /// A missing file logs a warning and yields an empty list instead of failing, and progress goes
    /// to 1 before one frame is yielded.
    /// </summary>
    public class LoadAssetExportListProcess : Process
    {
        private readonly string m_AssetExportListPath;
        public AssetExportList AssetExportList { get; private set; }

        public LoadAssetExportListProcess(string assetExportListPath) : base("Load Asset Export List")
        {
            m_AssetExportListPath = assetExportListPath;
        }

        protected override IEnumerator ProcessFunc()
        {
            if (File.Exists(m_AssetExportListPath))
            {
                string jsonString = File.ReadAllText(m_AssetExportListPath);
                AssetExportList = JsonConvert.DeserializeObject<AssetExportList>(jsonString, JsonSerializationHelper.CreateJsonSerializerSettings());
            }
            else
            {
                Debug.LogWarning($"Asset export list file not found at {m_AssetExportListPath}. Creating empty AssetExportList.");
                AssetExportList = new AssetExportList();
            }
            ChangeProgress(1);
            yield return null;
        }
    }
}
