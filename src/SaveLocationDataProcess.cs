/*
 * Serializes the location data to indented JSON and writes it to the given path as a single
 * coroutine step. Any existing file at that path is replaced after a warning is logged.
 * Serialization happens before the existing file is touched.
 */
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Daltavio.Processes;
using UnityEngine;
using Scripts.Serialization;
using WorldBuilder.Core;


public class SaveLocationDataProcess : Process
{
    private readonly string m_LocationDataFilePath;
    private readonly LocationData m_LocationData;

    public SaveLocationDataProcess(string locationDataFilePath, LocationData locationData) : base($"Save Location Data to: {locationDataFilePath}")
    {
        m_LocationDataFilePath = locationDataFilePath;
        m_LocationData = locationData;
    }

    protected override IEnumerator ProcessFunc()
    {
        // Serialize Location Data
        string locationDataJson = JsonConvert.SerializeObject(m_LocationData, Formatting.Indented, JsonSerializationHelper.CreateJsonSerializerSettings());

        if (File.Exists(m_LocationDataFilePath))
        {
            Debug.LogWarning($"Location Data file already exists and will be overwritten at path: {m_LocationDataFilePath}");
            File.Delete(m_LocationDataFilePath);
        }
        // Write Serialize Location Data file
        File.WriteAllText(m_LocationDataFilePath, locationDataJson);
        Debug.Log($"Saved location data: {m_LocationData.LocationName}");

        // All work finishes before this single yield, so the process completes in one step.
        yield return null;
    }
}
