/*
 * Unpacks a zip archive into a folder in one blocking call, overwriting files already there, then
 * sets progress to 1 and yields once.
 */
using System.Collections;
using System.IO.Compression;

namespace Daltavio.Processes
{
    /// <summary>Extracts a zip file into a folder, overwriting files that are there.</summary>
    public class ExtractFilesProcess : Process
    {
        private readonly string m_ZipFilePath;
        private readonly string m_ExtractionPath;

        public ExtractFilesProcess(string zipFilePath, string extractionPath) : base("Extract " + zipFilePath)
        {
            m_ZipFilePath = zipFilePath;
            m_ExtractionPath = extractionPath;
        }

        protected override IEnumerator ProcessFunc()
        {
            // An exception thrown here, for example for a missing or corrupt zip, is caught by
            // Process.Run, which fails the process.
            ZipFile.ExtractToDirectory(m_ZipFilePath, m_ExtractionPath, true);
            ChangeProgress(1);
            yield return null;
        }
    }
}
