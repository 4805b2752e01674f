using System.Collections;
using System.Collections.Generic;
using System.IO;
using Daltavio.Processes;

namespace WorldBuilder.Core.Processes
{
    /// <summary>Finds the project template folders below a root folder (one sub-folder a template).</summary>
    public class GetProjectTemplatePathProcess : Process
    {
        private string m_RootPath;
        protected List<string> m_Paths = new List<string>();

        public List<string> Paths => m_Paths;

        public GetProjectTemplatePathProcess(string rootPath) : base($"Get project templates from: {rootPath}")
        {
            m_RootPath = rootPath;
        }

        protected string GetTemplatePath()
        {
            return m_RootPath;
        }

        /// <summary>
        /// A missing root folder gives an empty Paths list, not a failure. Each immediate
        /// sub-folder counts as one template, and nested folders are not searched.
        /// </summary>
        protected override IEnumerator ProcessFunc()
        {
            if (Directory.Exists(m_RootPath))
            {
                m_Paths.AddRange(Directory.GetDirectories(m_RootPath));
            }
            yield break;
        }
    }
}
