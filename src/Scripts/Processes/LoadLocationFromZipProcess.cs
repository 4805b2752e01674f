/*
 * Loads a location packaged as a zip. It downloads the file, extracts it, reads LocationData.json,
 * and then runs a full LoadLocationProcess on the extracted files. The steps are chained with
 * Add(process, dependency), so each one starts after the one before it. The last step is a nested
 * process because the file names LoadLocationProcess needs are only known once LocationData.json
 * has been read.
 */
using Daltavio.Helpers;
using Daltavio.Processes;
using Scripts.Interfaces.References;
using System.Collections;
using System.IO;
using UnityEngine;
using WorldBuilder.Core;

namespace Scripts.Processes
{
    public class LoadLocationFromZipProcess : ContainerProcess
    {
        private LoadProcessHooks m_LoadProcessHooks;

        private readonly string m_ZipUrl;
        private readonly string m_ZipFilePath;
        private readonly string m_ExtractionPath;
        private readonly bool m_LoadActiveScene;
        private LoadLocationDataProcess m_LoadLocationDataProcess;
        /// <summary>
        /// Exposes the location data read from the extraction folder. The inner LoadLocationProcess
        /// reads the same file again through its own data process.
        /// </summary>
        public LoadLocationDataProcess LoadLocationDataProcess
        {
            get
            {
                return m_LoadLocationDataProcess;
            }
        }

        public LoadLocationFromZipProcess(LoadProcessHooks loadProcessHooks, string zipUrl, string zipFilePath, string extractionPath, bool loadActiveScene = true) : base("Load Location from zip: " + zipFilePath)
        {
            m_LoadProcessHooks = loadProcessHooks;
            m_ZipUrl = zipUrl;
            m_ZipFilePath = zipFilePath;
            m_ExtractionPath = extractionPath;
            m_LoadActiveScene = loadActiveScene;

            // The subprocess chain is fixed at construction, so the URL and paths cannot change
            // afterwards.
            SetupSubProcesses();
        }

        private void SetupSubProcesses()
        {
            DownloadFileProcess downloadProcess = new DownloadFileProcess(m_ZipUrl, m_ZipFilePath);
            Add(downloadProcess);

            ExtractFilesProcess extractFilesProcess = new ExtractFilesProcess(m_ZipFilePath, m_ExtractionPath);
            Add(extractFilesProcess, downloadProcess);

            // The file name is fixed, so every zip must contain LocationData.json at the root of
            // the extraction path.
            m_LoadLocationDataProcess = new LoadLocationDataProcess(Path.Combine(m_ExtractionPath, "LocationData.json"));
            Add(m_LoadLocationDataProcess, extractFilesProcess);

            // This step depends on the data process because its ProcessFunc reads LocationData to
            // build the remaining paths.
            LoadLocationAfterDataProcess loadLocationAfterDataProcess = new LoadLocationAfterDataProcess(m_LoadProcessHooks, m_LoadLocationDataProcess, m_ExtractionPath, m_LoadActiveScene);
            Add(loadLocationAfterDataProcess, m_LoadLocationDataProcess);
        }

        private class LoadLocationAfterDataProcess : Process
        {
            private LoadProcessHooks m_LoadProcessHooks;
            private readonly LoadLocationDataProcess m_LoadLocationDataProcess;
            private readonly string m_ExtractionPath;
            private readonly bool m_LoadActiveScene;

            public LoadLocationAfterDataProcess(LoadProcessHooks loadProcessHooks, LoadLocationDataProcess loadLocationDataProcess, string extractionPath, bool loadActiveScene) : base("Continue Loading Location")
            {
                m_LoadProcessHooks = loadProcessHooks;
                m_LoadLocationDataProcess = loadLocationDataProcess;
                m_ExtractionPath = extractionPath;
                m_LoadActiveScene = loadActiveScene;
            }

            protected override IEnumerator ProcessFunc()
            {
                // LoadLocationDataProcess always sets LocationData, either from the file or as a
                // new instance, so this is not null once the dependency has finished.
                LocationData locationData = m_LoadLocationDataProcess.LocationData;

                // Combine paths
                string locationFilePath = Path.Combine(m_ExtractionPath, locationData.LocationFile);
                // Path.Combine throws ArgumentNullException if any of these file names is null in
                // the loaded data.
                string assetExportListPath = Path.Combine(m_ExtractionPath, locationData.AssetExportListFile);
                string assetArchivePath = Path.Combine(m_ExtractionPath, locationData.AssetArchiveFile);
                string logicFilePath = Path.Combine(m_ExtractionPath, locationData.LocationLogicFile);
                Debug.Log(locationFilePath);
                Debug.Log(assetExportListPath);
                Debug.Log(assetArchivePath);
                Debug.Log(logicFilePath);

                // Start LoadLocationProcess
                LoadLocationProcess loadLocationProcess = new LoadLocationProcess(
                    m_LoadProcessHooks, 
                    Path.Combine(m_ExtractionPath, "LocationData.json"),
                    locationFilePath,
                    assetExportListPath,
                    assetArchivePath,
                    logicFilePath,
                    true,
                    m_LoadActiveScene
                );

                // The load is started as a separate process rather than added to this container,
                // so this step tracks its completion by polling.
                loadLocationProcess.Start();

                // Wait until LoadLocationProcess is complete
                while (!loadLocationProcess.IsFinished())
                {
                    // Progress is held at 0.5 for every waiting frame and then jumps to 1 once the
                    // inner load reports finished.
                    ChangeProgress(0.5f);
                    yield return null;
                }

                ChangeProgress(1);
            }
        }
    }
}
