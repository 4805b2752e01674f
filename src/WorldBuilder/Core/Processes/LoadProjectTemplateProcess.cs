/*
 * Reads a template folder into a ProjectTemplate, exposed through Template. The checks run in
 * order: the folder exists, the description file exists and is non-empty, the banner image loads,
 * and the project subfolder exists. A failed check sets the status to failed and leaves Template
 * null; a missing banner does not.
 */
using Daltavio.Processes;
using System.Collections;
using System.IO;
using UnityEngine;
using WorldBuilder.Core;

namespace WorldBuilder.Core.Processes
{
    public class LoadProjectTemplateProcess : Process
    {
        private ProjectTemplate m_Template;
        public ProjectTemplate Template { get { return m_Template; } }

        private string m_Path = "";

        public LoadProjectTemplateProcess (string path) : base($"Load template from path: {path}", null)
        {
            m_Path = path;
        }

        protected override IEnumerator ProcessFunc ()
        {
            // Ensure valid directory path
            if (string.IsNullOrEmpty(m_Path) || !Directory.Exists(m_Path))
            {
                m_Status = ProcessStatus.Faild;
                yield break;
            }

            // Load Infos
            string title = Path.GetFileName(m_Path);

            string descriptionPath = Path.Combine(m_Path, ProjectTemplateHelper.DESCRIPTION_FILENAME);
            if (!File.Exists(descriptionPath))
            {
                m_Status = ProcessStatus.Faild;
                yield break;
            }

            string description = File.ReadAllText(descriptionPath);
            if (string.IsNullOrEmpty(description))
            {
                m_Status = ProcessStatus.Faild;
                yield break;
            }

            Texture2D bannerTexture = null;
            string textureSrc = Path.Combine(m_Path, ProjectTemplateHelper.BANNER_FILENAME);
            var downloadFile = new DownloadImageWebRequestProcess(null, textureSrc, null);
            // If the download does not finish successfully, bannerTexture stays null and the
            // template is still built with textureSrc.
            downloadFile.onFinished += (status) =>
            {
                if (status == ProcessStatus.Finished)
                {
                    bannerTexture = downloadFile.ResultTexture;
                }
            };
            downloadFile.Start();
            // Waiting here ensures bannerTexture is set before the template is constructed.
            yield return new WaitUntil(downloadFile.IsFinished);

            string projectTemplatePath = Path.Combine(m_Path, ProjectTemplateHelper.PROJECT_FOLDER_NAME);
            if (!Directory.Exists(projectTemplatePath))
            {
                m_Status = ProcessStatus.Faild;
                yield break;
            }

            m_Template = new ProjectTemplate(title, description, textureSrc, bannerTexture, projectTemplatePath);
        }
    }
}
