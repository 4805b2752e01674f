using System.Collections;
using System.IO;
using System.IO.Compression;

namespace Daltavio.Processes
{
    /// <summary>Packs the files of a folder into a zip file, replacing the zip file if it is there.</summary>
    public class PackageFilesProcess : Process
    {
        private readonly string m_SourcePath;
        private readonly string m_ZipFilePath;

        public PackageFilesProcess(string sourcePath, string zipFilePath) : base("Package " + sourcePath)
        {
            m_SourcePath = sourcePath;
            m_ZipFilePath = zipFilePath;
        }

        protected override IEnumerator ProcessFunc()
        {
            // CreateFromDirectory throws if the zip already exists, so any old one is deleted
            // first.
            if (File.Exists(m_ZipFilePath))
                File.Delete(m_ZipFilePath);

            // An exception here, such as a missing source folder, fails the process in Run.
            ZipFile.CreateFromDirectory(m_SourcePath, m_ZipFilePath);
            ChangeProgress(1);
            yield return null;
        }
    }
}
