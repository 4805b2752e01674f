using System;
using System.Collections.Generic;
using Daltavio.Processes;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// Makes an asset file from the files the user chose: an image sequence first gets its images
    /// (the pages of a PDF or PowerPoint file become images), then the files are packed into the asset file.
    /// </summary>
    public static class AssetImportHandler
    {
        public static void ImportAsset(IReferenceProvider referenceProvider, AssetTypes assetType, string targetFilePath, List<string> sourcePaths, Guid id, Action<Guid> onImported, Action<string> onError = null)
        {
            ContainerProcess importProcess = new ContainerProcess("Import asset");

            CreateTempFilesForImageSequenceProcess createTempFilesProcess = null;
            if (assetType == AssetTypes.ImageSequence)
            {
                createTempFilesProcess = new CreateTempFilesForImageSequenceProcess(referenceProvider, sourcePaths);
                importProcess.Add(createTempFilesProcess);
            }

            var createWBBFileProcess = new CreateWBBFileFromPathsProcess(targetFilePath, createTempFilesProcess == null ? sourcePaths : createTempFilesProcess.Result);
            createWBBFileProcess.onFinished += (status) =>
            {
                if (status == Process.ProcessStatus.Success)
                    onImported?.Invoke(id);
                else
                    onError?.Invoke("Couldn't import the asset files: " + string.Join(", ", sourcePaths));
            };
            importProcess.Add(createWBBFileProcess, createTempFilesProcess);

            importProcess.Start();
        }
    }
}
