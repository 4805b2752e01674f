using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Daltavio.Processes;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// Packs files into an asset file (.wbb, a zip with one entry per file). The list of paths is read when the
    /// process runs, so it may be the result list of a process that runs before.
    /// </summary>
    public class CreateWBBFileFromPathsProcess : Process
    {
        private readonly string m_WBBFilePath;
        private readonly List<string> m_Paths;

        public CreateWBBFileFromPathsProcess(string wbbFilePath, List<string> paths) : base("Create asset file " + Path.GetFileName(wbbFilePath))
        {
            m_WBBFilePath = wbbFilePath;
            m_Paths = paths;
        }

        protected override IEnumerator ProcessFunc()
        {
            // Checked at run time because an earlier process may fill the list. One missing file
            // fails the process before anything is written.
            if (m_Paths == null || m_Paths.Count == 0 || !m_Paths.TrueForAll(File.Exists))
            {
                Debug.LogError("Asset files not found for " + m_WBBFilePath);
                m_Status = ProcessStatus.Faild;
                yield break;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_WBBFilePath)));
            // ZipArchiveMode.Create opens the file as new, so an existing file must be removed
            // first.
            if (File.Exists(m_WBBFilePath))
                File.Delete(m_WBBFilePath);

            using (ZipArchive archive = ZipFile.Open(m_WBBFilePath, ZipArchiveMode.Create))
            {
                for (int i = 0; i < m_Paths.Count; i++)
                {
                    // Entries are named by file name alone. Two paths with the same name give two
                    // entries of one name, and ReadAssetFile keeps the last.
                    archive.CreateEntryFromFile(m_Paths[i], Path.GetFileName(m_Paths[i]));
                    // Progress after each file: with 4 files it is 0.25, 0.5, 0.75 and 1.
                    ChangeProgress((i + 1f) / m_Paths.Count);
                    yield return null;
                }
            }
        }
    }
}
