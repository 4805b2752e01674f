/*
 * Packages the open project as a zipped template. ProcessFunc runs in stages as a coroutine,
 * yielding and reporting progress between them: it makes a staging folder named after the template
 * under the export path, copies the project's assets, locations and two settings files into its
 * project subfolder, writes the description file, copies and renames the banner image if one
 * exists, zips the staging folder beside itself as name.zip, and deletes the staging folder. The
 * copy helpers recurse, overwrite existing files, and log instead of throwing when a source is
 * missing.
 */
using Daltavio.Processes;
using System.Collections;
using System.IO;
using System.IO.Compression;
using WorldBuilder.Core;
using WorldBuilder.Plugins;

namespace CyvaZo.Templates.Helper
{
    public class ExportTemplateProcess : Process
    {
        #region Consts & Readonly
        private const string LOCATIONS_FOLDER_NAME = "Locations";
        private const string ASSETS_FOLDER_NAME = "Assets";
        private const string PROJECT_SETTINGS_FILE_NAME = "projectSettings.json";
        #endregion


        #region Members
        private IReferenceProvider m_ReferenceProvider;
        private string m_Name;
        private string m_Description;
        private string m_ExportPath;
        private string m_ImagePath;
        #endregion


        #region Constructors
        public ExportTemplateProcess(IReferenceProvider referenceProvider, string name, string description, string exportPath, string imagePath) : base(null, null)
        {
            m_ReferenceProvider = referenceProvider;
            m_Name = name;
            m_Description = description;
            m_ExportPath = exportPath;
            m_ImagePath = imagePath;
        }
        #endregion


        #region Base Functions
        protected override IEnumerator ProcessFunc()
        {
            // Example: export path "D:/out" and name "Forest" give the staging folder
            // "D:/out/Forest" and later the archive "D:/out/Forest.zip".
            string templateFolderPath = Path.Combine(m_ExportPath, m_Name);
            Directory.CreateDirectory(templateFolderPath);
            ChangeProgress(.1f);
            // Hands control back between stages so the progress change can be observed before the
            // next step.
            yield return null;

            CopyProjectContentToExportDirectory(templateFolderPath);
            ChangeProgress(.5f);
            yield return null;

            File.WriteAllText(Path.Combine(templateFolderPath, ProjectTemplateHelper.DESCRIPTION_FILENAME), m_Description);
            ChangeProgress(.55f);
            yield return null;

            // The banner is optional here; a missing image file just skips this step.
            if (File.Exists(m_ImagePath))
            {
                CopyFile(m_ImagePath, templateFolderPath);
                // The image is copied under its own file name and then renamed; File.Move throws
                // if a file with the banner name is already in the staging folder.
                RenameFile(templateFolderPath, Path.GetFileName(m_ImagePath), ProjectTemplateHelper.BANNER_FILENAME);
            }
            ChangeProgress(.6f);
            yield return null;

            // ZipFile.CreateFromDirectory throws if the archive already exists, which is why the
            // exporter rejects names whose zip is present.
            ZipFile.CreateFromDirectory(templateFolderPath, Path.Combine(m_ExportPath, m_Name + ".zip"));
            ChangeProgress(.95f);
            yield return null;

            // The staging folder is removed only once the archive exists; an exception in an
            // earlier stage leaves it on disk.
            DeleteDirectory(templateFolderPath);
            ChangeProgress(1f);
        }
        #endregion


        #region Private Functions
        private void CopyProjectContentToExportDirectory(string templateFolderPath)
        {
            string projectFolderPath = Path.Combine(templateFolderPath, ProjectTemplateHelper.PROJECT_FOLDER_NAME);
            Directory.CreateDirectory(projectFolderPath);

            IProject project = m_ReferenceProvider.Project;
            // A missing assets or Locations folder is logged by CopyFolder and skipped, so the
            // template is still produced without it.
            CopyFolder(project.AssetPath, Path.Combine(projectFolderPath, ASSETS_FOLDER_NAME));
            CopyFolder(Path.Combine(project.Path, LOCATIONS_FOLDER_NAME), Path.Combine(projectFolderPath, LOCATIONS_FOLDER_NAME));
            // Both settings files land directly in the project subfolder, not in Assets or
            // Locations.
            CopyFile(Path.Combine(project.Path, project.BuilderProjectSettingsFileName), projectFolderPath);
            CopyFile(Path.Combine(project.Path, PROJECT_SETTINGS_FILE_NAME), projectFolderPath);
        }

        #region File & Folder Helper Functions
        /// <summary>
        /// Copies files first, then recurses into each subfolder, recreating the same tree under
        /// the destination.
        /// </summary>
        private void CopyFolder(string sourceDir, string destinationDir)
        {
            if (!Directory.Exists(sourceDir))
            {
                UnityEngine.Debug.LogError($"Source directory does not exist: {sourceDir}");
                return;
            }

            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }

            string[] files = Directory.GetFiles(sourceDir);
            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                string destFile = Path.Combine(destinationDir, fileName);
                File.Copy(file, destFile, true);
            }

            string[] subDirs = Directory.GetDirectories(sourceDir);
            foreach (string subDir in subDirs)
            {
                string dirName = Path.GetFileName(subDir);
                string destSubDir = Path.Combine(destinationDir, dirName);
                CopyFolder(subDir, destSubDir);
            }
        }

        /// <summary>
        /// Returns the destination file path, or null after logging when the source is missing.
        /// </summary>
        private string CopyFile(string sourceFilePath, string destinationDir)
        {
            if (!File.Exists(sourceFilePath))
            {
                UnityEngine.Debug.LogError($"Source file does not exist: {sourceFilePath}");
                return null;
            }

            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }

            string fileName = Path.GetFileName(sourceFilePath);
            string destFile = Path.Combine(destinationDir, fileName);
            File.Copy(sourceFilePath, destFile, true);

            return destFile;
        }

        private void RenameFile(string path, string originalName, string newName)
        {
            File.Move(Path.Combine(path, originalName), Path.Combine(path, newName));
        }

        /// <summary>
        /// Attributes are reset to Normal so read-only files can be deleted, and children go first
        /// because Directory.Delete with recursive false needs an empty folder.
        /// </summary>
        private void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(target_dir, false);
        }
        #endregion
        #endregion
    }
}
