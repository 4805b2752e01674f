using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daltavio.Processes;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// Makes an asset file from the files the user chose: an image sequence first gets its images
    /// (the pages of a PDF or PowerPoint file become images), then the files are packed into the asset file; a model's
    /// side files (the material libraries of an OBJ and the textures they name) are packed beside it.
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

            if (assetType == AssetTypes.Model)
                sourcePaths = sourcePaths.Concat(sourcePaths.SelectMany(SideFiles)).Distinct().ToList();

            // For an image sequence the packer is given the temp-file process's Result instead of
            // the chosen paths.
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

        /// <summary>The existing files that an OBJ (mtllib) or MTL file (texture maps) names beside it, and theirs.</summary>
        private static IEnumerable<string> SideFiles(string path)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            // Any other type of file, or a missing file, adds nothing.
            if ((extension != ".obj" && extension != ".mtl") || !File.Exists(path))
                yield break;

            foreach (string line in File.ReadLines(path))
            {
                string[] parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2 || !(parts[0] == "mtllib" || parts[0].StartsWith("map_") || parts[0] == "bump" || parts[0] == "norm"))
                    continue;
                // mtllib takes the rest of the line, joined with single spaces. A map line takes
                // its last token because options come first, e.g. "map_Kd -s 2 2 1 wood.png" gives
                // wood.png. Relative names resolve beside this file.
                string file = Path.Combine(Path.GetDirectoryName(path), parts[0] == "mtllib" ? string.Join(" ", parts, 1, parts.Length - 1) : parts[parts.Length - 1]);
                if (!File.Exists(file))
                    continue;
                yield return file;
                // A found MTL adds its own textures in turn.
                foreach (string sideFile in SideFiles(file))
                    yield return sideFile;
            }
        }
    }
}
