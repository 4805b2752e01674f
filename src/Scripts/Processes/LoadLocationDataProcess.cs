/*
 * Reads the location's JSON description into LocationData using the shared serializer settings and
 * passes its signals to the SignalsManager singleton. A missing file logs a warning and
 * substitutes a new LocationData, so later steps always find a non-null object; progress is then
 * set to 1 and one frame is yielded.
 */
using Newtonsoft.Json;
using Daltavio.Helpers;
using Daltavio.Processes;
using Scripts.Serialization;
using System.Collections;
using System.IO;
using UnityEngine;
using WorldBuilder.Core;
using WorldBuilder.Signals;

namespace Scripts.Processes
{
    public class LoadLocationDataProcess : Process
    {
        private readonly string m_LocationDataPath;
        public LocationData LocationData { get; private set; }

        public LoadLocationDataProcess(string locationDataPath) : base("Load Location Data")
        {
            m_LocationDataPath = locationDataPath;
        }

        protected override IEnumerator ProcessFunc()
        {
            if (File.Exists(m_LocationDataPath))
            {
                string jsonString = File.ReadAllText(m_LocationDataPath);
                LocationData = JsonConvert.DeserializeObject<LocationData>(jsonString, JsonSerializationHelper.CreateJsonSerializerSettings());

                // Only reached when the file was read; the fallback path leaves SignalsManager as
                // it was.
                SignalsManager.Instance.SetSignals(LocationData.Signals);
            }
            else
            {
                Debug.LogWarning($"Location data file not found at {m_LocationDataPath}. Creating new LocationData.");
                LocationData = new LocationData();
            }
            ChangeProgress(1);
            yield return null;
        }
    }
}
