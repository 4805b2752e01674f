/*
 * Builds a container process that saves a location as a chain of steps, each added so that it
 * depends on the one before. The chain runs the plugins' pre-save hook processes, then the
 * location data, the entities file, the asset export list and the logic file, then the post-save
 * hooks. The hooks are factories called while the chain is built, so each save gets new process
 * instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daltavio.Processes;
using Scripts.Interfaces.References;
using WorldBuilder.Core;
using WorldBuilder.Core.Processes;
using WorldBuilder.Signals;

namespace WorldBuilder.Scripts.Processes
{
    /// <summary>Saves a location into its folder: the location data, the scene entities, the asset export list and the logic file,
    /// with the save hooks of the plugins before and after (the counterpart of LoadLocationProcess).</summary>
    public class SaveLocationProcess : ContainerProcess
    {
        public SaveLocationProcess(SaveProcessHooks saveProcessHooks, Location location, string locationPath) : base("Save Location: " + location.Name)
        {
            LocationData locationData = location.LocationData;
            // The location data takes the signal list of the loaded location before any step runs,
            // so the saved data holds the current signals; with no SignalsManager instance this
            // throws.
            locationData.Signals = SignalsManager.Instance.Signals;

            // With no hooks or a null hook holder, lastProcess stays null and the data step is
            // added with no dependency, which makes it the head of the chain.
            Process lastProcess = AddProcessesFromHooksList(saveProcessHooks?.PreSaveProcessHooks, null);

            lastProcess = AddAfter(new SaveLocationDataProcess(Path.Combine(locationPath, Location.LOCATION_DATA_FILE_NAME), locationData), lastProcess);
            lastProcess = AddAfter(new SaveExportEntitiesProcess(Path.Combine(locationPath, locationData.LocationFile), locationData), lastProcess);
            lastProcess = AddAfter(new SaveAssetExportListProcess(Path.Combine(locationPath, locationData.AssetExportListFile), locationData), lastProcess);
            string logicFilePath = Path.Combine(locationPath, locationData.LocationLogicFile);
            lastProcess = AddAfter(new SaveLogicFileProcess(logicFilePath, logicFilePath), lastProcess);

            AddProcessesFromHooksList(saveProcessHooks?.PostSaveProcessHooks, lastProcess);
        }

        private Process AddAfter(Process process, Process dependentProcess)
        {
            Add(process, dependentProcess);
            return process;
        }

        /// <summary>
        /// Returns the last process added, or the given one unchanged when the list is null or
        /// empty, so the caller can keep chaining.
        /// </summary>
        private Process AddProcessesFromHooksList(List<Func<Process>> hooksList, Process dependentProcess)
        {
            Process lastProcess = dependentProcess;
            if (hooksList != null)
            {
                foreach (var funcProcess in hooksList)
                {
                    lastProcess = AddAfter(funcProcess(), lastProcess);
                }
            }
            return lastProcess;
        }
    }
}
