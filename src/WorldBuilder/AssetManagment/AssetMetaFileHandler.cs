using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Core;

namespace WorldBuilder.AssetManagment
{
    /// <summary>Reads and writes asset meta files (.wbm, the JSON of an AssetMetaData), named after the asset's id.</summary>
    public static class AssetMetaFileHandler
    {
        public const string META_FILE_EXTENSION = ".wbm";

        /// <summary>
        /// The path is "&lt;project.AssetPath&gt;/&lt;folder&gt;/&lt;id&gt;.wbm", so each asset has
        /// exactly one meta file per folder.
        /// </summary>
        public static string GenerateAssetMetaFilePath(IProject project, string folder, AssetMetaData metaData)
        {
            return GenerateAssetMetaFilePathFromId(project, folder, metaData.Id.ToString());
        }

        public static string GenerateAssetMetaFilePathFromId(IProject project, string folder, string id)
        {
            return Path.Combine(project.AssetPath, folder, id + META_FILE_EXTENSION);
        }

        /// <summary>The meta data of the file with its icon and thumbnails, or null if it can't be read.</summary>
        public static AssetMetaData Load(string path)
        {
            try
            {
                AssetMetaData metaData = JsonConvert.DeserializeObject<AssetMetaData>(File.ReadAllText(path));
                // A file that parses to null is returned as null; icons and thumbnails are loaded
                // only for an object that was read.
                metaData?.LoadIconAndThumbnails();
                return metaData;
            }
            catch (Exception e)
            {
                // Any read or parse failure is logged and gives null, so callers must check the
                // result.
                Debug.LogError("Couldn't read asset meta file " + path + ": " + e.Message);
                return null;
            }
        }

        public static void Save(string path, AssetMetaData metaData)
        {
            // The folder is created first; WriteAllText replaces an existing meta file.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonConvert.SerializeObject(metaData, Formatting.Indented));
        }
    }
}
