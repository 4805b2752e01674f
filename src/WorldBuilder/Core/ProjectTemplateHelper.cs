using System.IO;
using System.IO.Compression;

namespace WorldBuilder.Core
{
    /// <summary>The layout of a project template folder: a description, a banner and the project folder that a new project is copied from.</summary>
    public static class ProjectTemplateHelper
    {
        public const string DESCRIPTION_FILENAME = ProjectData.PROJECT_DESCRIPTION_FILE_NAME;
        public const string BANNER_FILENAME = "banner.png";
        public const string PROJECT_FOLDER_NAME = "Project";

        /// <summary>Unpacks a template zip (as the template exporter writes it) into the template folder and deletes the zip.</summary>
        public static void UnzipAndDeleteTemplateProjectZip(string templatePath, string zipPath)
        {
            // Files already in the template folder are overwritten. The zip is deleted only after
            // extraction returns, so an exception leaves it in place.
            ZipFile.ExtractToDirectory(zipPath, templatePath, true);
            File.Delete(zipPath);
        }
    }
}
