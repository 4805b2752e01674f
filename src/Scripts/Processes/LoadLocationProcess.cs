/*
 * Assembles the whole location load as a chain of sub-processes, each depending on the one before
 * it. In order these are: pre-load hooks, an optional additive scene load, location data, hooks,
 * location file, hooks, asset export list, hooks, an optional asset archive, object instantiation,
 * logic file, and post-load hooks. Each hook list is a set of factories called once while the
 * chain is built. LocationDataResult and StartPointData stay null until InstantiateSceneObjects
 * calls FinalizeLocationLoad on this instance.
 */
using Daltavio.Helpers;
using Daltavio.Processes;
using Scripts.Interfaces.References;
using Scripts.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.Core;

namespace Scripts.Processes
{
    public class LoadLocationProcess : ContainerProcess
    {
        private const string LOCATION_SCENE_NAME = "LocationScene";

        private readonly string m_LocationDataPath;
        private readonly string m_LocationFilePath;
        private readonly string m_AssetExportListPath;
        private readonly string m_AssetArchivePath;
        private readonly string m_LogicFilePath;
        private readonly bool m_DeserializeWithAssets;
        private readonly bool m_LoadActiveScene;

        /// <summary>
        /// Both results are null until FinalizeLocationLoad runs.
        /// </summary>
        private StartPointData m_StartPointData;
        private LocationData m_LocationDataResult;

        private LoadLocationDataProcess m_LoadLocationDataProcess;
        private LoadProcessHooks m_LoadProcessHooks;

        public LocationData LocationDataResult
        {
            get
            {
                return m_LocationDataResult;
            }
        }

        public StartPointData StartPointData
        {
            get
            {
                return m_StartPointData;
            }
        }

        public LoadLocationProcess(
            LoadProcessHooks loadProcessHooks,
            string locationDataPath, 
            string locationFilePath, 
            string assetExportListPath,
            string assetArchivePath,
            string logicFilePath, 
            bool deserializeWithAssets = false, 
            bool loadActiveScene = true
        ) : base("Load World from: " + locationDataPath)
        {
            m_LoadProcessHooks = loadProcessHooks;
            m_LocationDataPath = locationDataPath;
            m_LocationFilePath = locationFilePath;
            m_AssetExportListPath = assetExportListPath;
            m_AssetArchivePath = assetArchivePath;
            m_LogicFilePath = logicFilePath;
            m_DeserializeWithAssets = deserializeWithAssets;
            m_LoadActiveScene = loadActiveScene;

            // Building the chain in the constructor means every hook factory runs at construction
            // time, not when the process starts.
            SetupSubProcesses();
        }

        private void SetupSubProcesses()
        {
            // The first step gets a null dependency, so it has nothing to wait on.
            Process lastProcess = null;

            // The ?. and the null check in AddProcessesFromHooksList let both a null hooks object
            // and a null list add nothing and pass lastProcess through unchanged.
            lastProcess = AddProcessesFromHooksList(m_LoadProcessHooks?.PreLoadProcessHooks, lastProcess);

            LoadSceneProcess loadSceneProcess = null;

            if (m_LoadActiveScene)
            {
                // When loadActiveScene is false the scene is not loaded, and the data step depends
                // directly on the pre-load hooks or on nothing.
                loadSceneProcess = new LoadSceneProcess(LOCATION_SCENE_NAME);
                Add(loadSceneProcess, lastProcess);
                lastProcess = loadSceneProcess;
            }

            m_LoadLocationDataProcess = new LoadLocationDataProcess(m_LocationDataPath);
            Add(m_LoadLocationDataProcess, lastProcess);
            lastProcess = m_LoadLocationDataProcess;

            lastProcess = AddProcessesFromHooksList(m_LoadProcessHooks?.PostLoadLocationDataProcessHooks, lastProcess);

            LoadLocationFileProcess loadLocationFileProcess = new LoadLocationFileProcess(m_LocationFilePath);
            Add(loadLocationFileProcess, lastProcess);
            lastProcess = loadLocationFileProcess;

            lastProcess = AddProcessesFromHooksList(m_LoadProcessHooks?.PostLoadLocationProcessHooks, lastProcess);

            LoadAssetExportListProcess loadAssetExportListProcess = new LoadAssetExportListProcess(m_AssetExportListPath);
            Add(loadAssetExportListProcess, lastProcess);
            lastProcess = loadAssetExportListProcess;

            lastProcess = AddProcessesFromHooksList(m_LoadProcessHooks?.PostLoadAssetExportListProcessHooks, lastProcess);

            // This stays null unless assets are deserialized. InstantiateSceneObjects receives the
            // same flag as its shallow-mode switch, so it only touches this reference when it is
            // set.
            LoadAssetArchiveProcess loadAssetArchiveProcess = null;

            if (m_DeserializeWithAssets)
            {
                // Application.temporaryCachePath is passed as the directory used for video
                // extraction.
                loadAssetArchiveProcess = new LoadAssetArchiveProcess(m_AssetArchivePath, m_AssetExportListPath, Application.temporaryCachePath);
                Add(loadAssetArchiveProcess, lastProcess);
                lastProcess = loadAssetArchiveProcess;
            }

            // The container passes itself in so the instantiation step can call
            // FinalizeLocationLoad once the location data is available.
            InstantiateSceneObjects instantiateSceneObjectsProcess = new InstantiateSceneObjects(m_LogicFilePath, this, loadLocationFileProcess, m_LoadLocationDataProcess, loadAssetArchiveProcess, m_DeserializeWithAssets);
            Add(instantiateSceneObjectsProcess, lastProcess);
            lastProcess = instantiateSceneObjectsProcess;

            LoadLogicFileProcess loadLogicFileProcess = new LoadLogicFileProcess(m_LogicFilePath);
            Add(loadLogicFileProcess, lastProcess);
            lastProcess = loadLogicFileProcess;

            // The returned last process is not kept, because nothing is chained after the
            // post-load hooks.
            AddProcessesFromHooksList(m_LoadProcessHooks?.PostLoadProcessHooks, lastProcess);
        }

        /// <summary>
        /// Appends one process per factory, each depending on the previous one, and returns the new
        /// tail. For example, hooks A and B after X give A depending on X, B depending on A, and a
        /// return of B. An empty or null list returns dependentProcess.
        /// </summary>
        private Process AddProcessesFromHooksList(List<Func<Process>> hooksList, Process dependentProcess)
        {
            Process lastProcess = dependentProcess;

            if (hooksList != null)
            {
                foreach (var funcProcess in hooksList)
                {
                    Process customProcess = funcProcess();
                    Add(customProcess, lastProcess);

                    lastProcess = customProcess; // Each new custom process becomes the next dependency target
                }
            }

            return lastProcess;
        }

        /// <summary>
        /// This must be called only after m_LoadLocationDataProcess has finished; otherwise
        /// LocationData is null and reading StartPointData throws.
        /// </summary>
        public void FinalizeLocationLoad()
        {
            m_LocationDataResult = m_LoadLocationDataProcess.LocationData;
            m_StartPointData = m_LocationDataResult.StartPointData;
        }
    }
}
