/*
 * Exports a location as one zip archive, run as a yielding process. The location's data, with the
 * current signals attached, becomes indented JSON. The location serializer writes its own files
 * into a fresh temp folder beside the target. The JSON, whichever of those files exist and the
 * location's logic file are then packed into a zip built in a second temp folder. Only after the
 * zip is closed are the temp folders removed and the zip moved onto the target path, replacing any
 * file already there.
 */
using System;
using System.IO;
using System.Collections;
using Newtonsoft.Json;
using Daltavio.Processes;
using Scripts.Serialization;
using UnityEngine;
using System.IO.Compression;
using System.Text;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Processes
{
    public class SerializeLocationProcess : Process
    {
        private Location m_Location;
        private string m_ExportFilepath;
        private static bool m_IsInitialized;
        private bool m_SerializeWithAssets;

        /// <summary>
        /// The base title reads the location's name, so the location must not be null.
        /// </summary>
        public SerializeLocationProcess(Location location, string exportFilepath, bool serializeWithAssets = false) : base(
            $"Export World {location.LocationData.LocationName} to: {exportFilepath}", (Sprite)null)
        {
            m_ExportFilepath = exportFilepath;
            m_Location = location;
            m_SerializeWithAssets = serializeWithAssets;

            if (!m_IsInitialized)
            {
                m_IsInitialized = true;
            }
        }

        protected override IEnumerator ProcessFunc()
        {
            // Waits two seconds of real time, so a paused or scaled game clock does not stretch
            // the delay.
            yield return new WaitForSecondsRealtime(2.0f);

            var locationData = m_Location.LocationData;
            // Signals are attached before the JSON is built and before the serializer runs, so
            // both see the current set.
            locationData.Signals = SignalsManager.Instance.Signals;
            
            var exportPath = m_ExportFilepath;

            var locationDataJson = JsonConvert.SerializeObject(locationData, Formatting.Indented,
                JsonSerializationHelper.CreateJsonSerializerSettings());

            var locationDataFileName = "LocationData.json";

            // A null result (e.g. for a root path) skips the whole export and the process simply
            // ends.
            var exportPathTemp = Path.GetDirectoryName(exportPath);

            if (exportPathTemp != null)
            {
                // The "N" format gives 32 hex digits with no hyphens, so each run gets its own
                // temp folder name.
                var zipTempPath = Path.Combine(exportPathTemp, "ziptemp_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(zipTempPath);

                exportPathTemp = Path.Combine(exportPathTemp, "temp_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(exportPathTemp);

                var locationTempPath = Path.Combine(exportPathTemp, locationData.LocationFile);
                var assetExportListTempPath = Path.Combine(exportPathTemp, locationData.AssetExportListFile);
                var assetArchiveTempPath = Path.Combine(exportPathTemp, locationData.AssetArchiveFile);
               
                ChangeProgress(0.3f);
                // The serializer's enumerator runs to completion before zipping, so its output
                // files exist on disk by the time they are checked below.
                yield return LocationSerializer.Instance.SerializeLocation(locationData, locationTempPath, assetExportListTempPath, m_SerializeWithAssets, assetArchiveTempPath);

                using (var stream = new MemoryStream())
                {
                    byte[] locationJsonData = Encoding.UTF8.GetBytes(locationDataJson);

                    stream.Write(locationJsonData, 0, locationJsonData.Length);
                    // Rewinds after writing; without this CopyTo would start at the end and the
                    // JSON entry would be empty.
                    stream.Seek(0, SeekOrigin.Begin);

                    var zipTempFilePath = Path.Combine(zipTempPath, Path.GetFileName(exportPath));

                    using (var archive = ZipFile.Open(zipTempFilePath, ZipArchiveMode.Create))
                    {
                        var locationDataInfo = archive.CreateEntry(locationDataFileName);
                        using (var entryStream = locationDataInfo.Open())
                        {
                            stream.CopyTo(entryStream);
                        }

                        // Each file is added only if present, so any the serializer did not write
                        // are left out of the archive.
                        if (File.Exists(locationTempPath))
                        {
                            archive.CreateEntryFromFile(locationTempPath, locationData.LocationFile);
                        }

                        if (File.Exists(assetExportListTempPath))
                        {
                            archive.CreateEntryFromFile(assetExportListTempPath, locationData.AssetExportListFile);
                        }

                        // The logic file is read from the location's own path, not the temp
                        // folder, and is not deleted afterwards.
                        if (File.Exists(m_Location.LogicPath))
                        {
                            archive.CreateEntryFromFile(m_Location.LogicPath, locationData.LocationLogicFile);
                        }

                        if (File.Exists(assetArchiveTempPath))
                        {
                            archive.CreateEntryFromFile(assetArchiveTempPath, locationData.AssetArchiveFile);
                        }
                    }

                    if (File.Exists(locationTempPath))
                    {
                        File.Delete(locationTempPath);
                    }

                    if (File.Exists(assetExportListTempPath))
                    {
                        File.Delete(assetExportListTempPath);
                    }
                    
                    if (File.Exists(assetArchiveTempPath))
                    {
                        File.Delete(assetArchiveTempPath);
                    }

                    // The recursive delete also clears anything else left in the temp folder.
                    Directory.Delete(exportPathTemp, true);

                    // File.Move throws if the destination exists, so an older export is removed
                    // first.
                    if (File.Exists(exportPath))
                    {
                        File.Delete(exportPath);
                    }
                    File.Move(zipTempFilePath, exportPath);
                    Directory.Delete(zipTempPath, true);

                    Debug.Log($"Saved location: {locationData.LocationName}");
                }
            }

            yield return null;
        }

    }
}
