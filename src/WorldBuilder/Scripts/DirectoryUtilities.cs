using System.IO;

namespace WorldBuilder.Scripts
{
    public static class DirectoryUtilities
    {
        /// <summary>Copies every file and folder of the source folder into the target folder (created if missing), overwriting files.</summary>
        public static void CopyFiles(string sourcePath, string targetPath)
        {
            Directory.CreateDirectory(targetPath);

            // Folders are made first, so empty folders are copied too and every file's target
            // folder exists before File.Copy.
            foreach (string folder in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Path.Combine(targetPath, Path.GetRelativePath(sourcePath, folder)));

            foreach (string file in Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories))
                File.Copy(file, Path.Combine(targetPath, Path.GetRelativePath(sourcePath, file)), true);
        }
    }
}
