/*
 * Creates script assets in the project's Local asset folder. Each one gets a new Guid, a metadata
 * file with the SourceCode type and icon, and a folder derived from that Guid. Create leaves the
 * folder empty, while Import fills it with a copy of a chosen folder. Import asks for confirmation
 * through a yes/no popup when the folder holds no .cs file at any depth, and copies only after a
 * yes. Both paths save the metadata before touching the folder and end by raising the
 * imported-asset event with the new id.
 */
using CyvaZo.AssetManagment;

using System;
using System.IO;

using UnityEngine;

using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

namespace CyvaZo.AssetCreation
{
    public static class ScriptCreator
    {
        #region var
        private const string ASSET_FOLDER_NAME = "Local";
        #endregion var

        #region create
        public static void Create(IReferenceProvider referenceProvider, string assetName)
        {
            Guid id = Guid.NewGuid();
            AssetMetaData assetMetaData = new AssetMetaData();
            assetMetaData.ChangeValues(id, AssetTypes.SourceCode, assetName, "C# script folder", referenceProvider.AssetDataProvider.GetIconByAssetType(AssetTypes.SourceCode), null, null);

            string metaPath = AssetMetaFileHandler.GenerateAssetMetaFilePath(referenceProvider.Project, ASSET_FOLDER_NAME, assetMetaData);
            string filePath = AssetFileHandler.GenerateAssetFolderPath(referenceProvider.Project, ASSET_FOLDER_NAME, id);

            AssetMetaFileHandler.Save(metaPath, assetMetaData);

            if (!Directory.Exists(filePath))
                Directory.CreateDirectory(filePath);

            AssetManagment.UILocalAssetImporter.InvokeOnAssetImported(id);
        }
        public static void Import(IReferenceProvider referenceProvider, string folderPath)
        {
            // The search covers all subfolders, so a single .cs file anywhere below the folder
            // skips the confirmation.
            if(Directory.GetFiles(folderPath, "*.cs", SearchOption.AllDirectories).Length == 0)
            {
                referenceProvider.PopupSystem.ShowYesNoPopup("Script Asset Import",
                "Do you really want to import this folder? There is no C# script in it.",
                () => CreateFromImport(referenceProvider, folderPath));
            }
            else
            {
                CreateFromImport(referenceProvider, folderPath);
            }
        }
        private static void CreateFromImport(IReferenceProvider referenceProvider, string folderPath)
        {
            Guid id = Guid.NewGuid();
            AssetMetaData assetMetaData = new AssetMetaData();
            // The asset is named after the last segment of the path, so "C:/src/Tools" becomes
            // "Tools".
            assetMetaData.ChangeValues(id, AssetTypes.SourceCode, Path.GetFileName(folderPath), "C# script folder", referenceProvider.AssetDataProvider.GetIconByAssetType(AssetTypes.SourceCode), null, null);

            string metaPath = AssetMetaFileHandler.GenerateAssetMetaFilePath(referenceProvider.Project, ASSET_FOLDER_NAME, assetMetaData);
            string filePath = AssetFileHandler.GenerateAssetFolderPath(referenceProvider.Project, ASSET_FOLDER_NAME, id);

            AssetMetaFileHandler.Save(metaPath, assetMetaData);

            // The destination is a folder derived from a freshly generated Guid, so the copy
            // writes into a new location.
            CopyDirectory(folderPath, filePath, true);

            AssetManagment.UILocalAssetImporter.InvokeOnAssetImported(id);
        }
        /// <summary>
        /// Copies the files of each level before descending into its subfolders, rebuilding the
        /// same tree under destinationDir.
        /// </summary>
        private static void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
        {
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDir);

            // Check if the source directory exists
            if (!dir.Exists)
                throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and copy to the destination directory
            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = Path.Combine(destinationDir, file.Name);
                // CopyTo without an overwrite flag throws if the target file already exists.
                file.CopyTo(targetFilePath);
            }

            // If recursive and copying subdirectories, recursively call this method
            if (recursive)
            {
                foreach (DirectoryInfo subDir in dirs)
                {
                    string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                    // Each subfolder is copied into a folder of the same name under the
                    // destination, down to any depth.
                    CopyDirectory(subDir.FullName, newDestinationDir, true);
                }
            }
        }
        #endregion create
    }
}
