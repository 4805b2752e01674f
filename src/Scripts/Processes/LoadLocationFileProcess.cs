/*
 * Reads the location file, a JSON array of ExportEntity records, into ExportEntities using the
 * shared serializer settings. A missing file logs a warning and gives an empty list, so
 * InstantiateSceneObjects then creates no entities; progress is set to 1 before one frame is
 * yielded.
 */
using Newtonsoft.Json;
using Daltavio.Helpers;
using Daltavio.Processes;
using Scripts.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WorldBuilder.Core;

namespace Scripts.Processes
{
    public class LoadLocationFileProcess : Process
    {
        private readonly string m_LocationFilePath;
        public List<ExportEntity> ExportEntities { get; private set; }

        public LoadLocationFileProcess(string locationFilePath) : base("Load Location File")
        {
            m_LocationFilePath = locationFilePath;
        }

        protected override IEnumerator ProcessFunc()
        {
            if (File.Exists(m_LocationFilePath))
            {
                string jsonString = File.ReadAllText(m_LocationFilePath);
                ExportEntities = JsonConvert.DeserializeObject<List<ExportEntity>>(jsonString, JsonSerializationHelper.CreateJsonSerializerSettings());
            }
            else
            {
                Debug.LogWarning($"Location file not found at {m_LocationFilePath}. Creating empty ExportEntities list.");
                ExportEntities = new List<ExportEntity>();
            }
            ChangeProgress(1);
            yield return null;
        }
    }
}
