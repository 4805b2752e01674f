using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using WorldBuilder.Core;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// Paths and contents of asset files. An asset file (.wbb) is a zip of the asset's files; a script asset is a folder.
    /// Both lie in a folder of the project's asset path, named after the asset's id.
    /// </summary>
    public static class AssetFileHandler
    {
        public const string ASSET_FILE_EXTENSION = ".wbb";

        public static string GenerateAssetFilePath(IProject project, string folder, AssetMetaData metaData)
        {
            return GenerateAssetFilePathFromId(project, folder, metaData.Id.ToString());
        }

        public static string GenerateAssetFilePathFromId(IProject project, string folder, string id)
        {
            // Example: folder "Models" gives "<AssetPath>/Models/<id>.wbb".
            return Path.Combine(project.AssetPath, folder, id + ASSET_FILE_EXTENSION);
        }

        public static string GenerateAssetFolderPath(IProject project, string folder, Guid id)
        {
            return Path.Combine(project.AssetPath, folder, id.ToString());
        }

        /// <summary>The content of one entry of a zip file, or null if the file or entry does not exist.</summary>
        public static byte[] GetDataFromZipFile(string zipFilePath, string entryName)
        {
            // A missing file gives null instead of an exception; an unreadable zip still throws
            // from OpenRead.
            if (!File.Exists(zipFilePath))
                return null;

            using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
            {
                ZipArchiveEntry entry = archive.GetEntry(entryName);
                if (entry == null)
                    return null;
                using (Stream entryStream = entry.Open())
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    entryStream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }

        /// <summary>Writes a zip file (replacing an existing one) with one entry holding the data.</summary>
        public static void CreateWithBinary(string zipFilePath, byte[] data, string entryName)
        {
            // GetFullPath makes a bare file name still yield a directory, and any missing folders
            // are created.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(zipFilePath)));
            // Create mode opens the file as new, which fails on an existing file, so an old one is
            // deleted first.
            if (File.Exists(zipFilePath))
                File.Delete(zipFilePath);

            using (ZipArchive archive = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
            using (Stream entryStream = archive.CreateEntry(entryName).Open())
                entryStream.Write(data, 0, data.Length);
        }

        public static byte[] EncodeString(string text)
        {
            // UTF-8 with no byte order mark. DecodeString is the counterpart and passes null
            // through.
            return Encoding.UTF8.GetBytes(text);
        }

        public static string DecodeString(byte[] data)
        {
            return data == null ? null : Encoding.UTF8.GetString(data);
        }
    }
}
