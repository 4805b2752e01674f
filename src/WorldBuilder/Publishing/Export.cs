/*
 * Records one export of a project and creates its folder. The public constructor copies the
 * project's name, stamps the current local time and creates a timestamped folder under the
 * project's Exports folder. The private constructor lets Json.NET rebuild a saved record through
 * the private fields, which are the only serialized members.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using WorldBuilder.Core;

namespace WorldBuilder.Publishing
{
    /// <summary>An export of a project: a folder below the project's Exports folder with the world loader, the locations and their VRML files.</summary>
    public class Export
    {
        public const string EXPORTS_FOLDER_NAME = "Exports";

        [JsonProperty("Name")]
        private string m_Name;
        [JsonProperty("ProjectName")]
        private string m_ProjectName;
        [JsonProperty("ExportTimeStamp")]
        private DateTime m_ExportTimeStamp;
        [JsonProperty("ExportPath")]
        private string m_ExportPath;

        [JsonIgnore]
        public string Name => m_Name;
        [JsonIgnore]
        public string ProjectName => m_ProjectName;
        [JsonIgnore]
        public DateTime ExportTimeStamp => m_ExportTimeStamp;
        [JsonIgnore]
        public string ExportPath => m_ExportPath;

        [JsonConstructor]
        private Export() { }

        public Export(Project project, string name)
        {
            m_Name = name;
            m_ProjectName = project.Name;
            m_ExportTimeStamp = DateTime.Now;
            // The folder name is the export name, an underscore and the stamp as yyyyMMdd_HHmmss,
            // so two exports of one name get separate folders unless they start in the same
            // second.
            m_ExportPath = Path.Combine(project.Path, EXPORTS_FOLDER_NAME, $"{name}_{m_ExportTimeStamp:yyyyMMdd_HHmmss}");
            Directory.CreateDirectory(m_ExportPath);
        }
    }
}
