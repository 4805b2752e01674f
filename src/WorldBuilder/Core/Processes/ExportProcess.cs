/*
 * Builds the export as a chain of steps: a 2-second wait, the loader bundle copy, then three steps
 * for each selected location. Those three are the folder export, the asset archive save and the
 * zip packaging. Each Add after the first gets the previously added step as its second argument.
 * lastProcess carries the previous location's packaging step, which links the locations into one
 * sequence. With no selected locations, only the wait and the bundle copy are added.
 */
using System.Collections.Generic;
using System.IO;
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.Core;
using WorldBuilder.Plugins;
using Scripts;
using Scripts.Processes;

namespace WorldBuilder.Core.Processes
{
    public class ExportProcess : ContainerProcess
    {
        public ExportProcess (IReferenceProvider referenceProvider, Publishing.Export export, Project project, List<Location> selectedLocations) : base("Export")
        {
            Process waitOnBundleProcess = new WaitProcess("", 2f);
            Add(waitOnBundleProcess);

            var exportWorldProcess = new ExportWorldProcess(export, project);
            Add(exportWorldProcess, waitOnBundleProcess);

            Process lastProcess = exportWorldProcess;
            foreach (var location in selectedLocations)
            {
                // This is the same folder ExportLocationProcess copies into. The archive and
                // export list files are saved inside it before it is packaged.
                string locationExportPath = Path.Combine(export.ExportPath, location.LocationFolderName);

                // Copy location
                var exportLocationProcess = new ExportLocationProcess(referenceProvider, export, location);
                Add(exportLocationProcess, lastProcess);

                // Save AssetArchive
                var saveAssetArchiveProcess = new SaveAssetArchiveProcess(Path.Combine(locationExportPath, location.LocationData.AssetArchiveFile), Path.Combine(locationExportPath, location.LocationData.AssetExportListFile));
                Add(saveAssetArchiveProcess, exportLocationProcess);

                // Package exported location
                string finalLocationExportPath = Path.Combine(export.ExportPath, location.LocationFolderName + ".zip");
                var packageLocalFilesProcess = new PackageFilesProcess(locationExportPath, finalLocationExportPath);
                Add(packageLocalFilesProcess, saveAssetArchiveProcess);

                lastProcess = packageLocalFilesProcess;
            }
        }
    }
}
