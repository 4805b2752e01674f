/*
 * Supplies CALRINOR project templates, stored under the app's persistent data folder, and adds a
 * shop button to the create-project screen once setup finishes.
 */
using System.IO;
using UnityEngine;
using Daltavio.Processes;
using WorldBuilder.Plugins;
using WorldBuilder.Core.Processes;
using EllaRa.BackendCalls;
using EllaRa.UI;

namespace EllaRa.Templates
{
    public class CALRINORProjectTemplateProvider : PluginBase, IProjectTemplateProvider
    {
        const string ProjectTemplatesFolderName = "CALRINOR_ProjectTemplates";

        public override PluginFeatureFlags Features => PluginFeatureFlags.ProjectTemplateProvider;

        /// <summary>
        /// Templates live in a fixed subfolder of Application.persistentDataPath.
        /// </summary>
        string ProjectTemplatesFolderPath => Path.Combine(Application.persistentDataPath, ProjectTemplatesFolderName);

        public override void CreateSetupProcess()
        {
            base.CreateSetupProcess();
            // Hooks the setup process set up by the base call; the shop button is added on any
            // finish status.
            m_SetupProcess.onFinished += (Process.ProcessStatus status) =>
            {
                CALRINOR_UIFactory.CreateShopButton(ReferenceProvider, ReferenceProvider.CreateProjectScreenController.ButtonBar);
            };
        }

        public GetProjectTemplatePathProcess CreateGetProjectTemplatePathProcess()
        {
            return new CALRINORGetProjectTemplatePathProcess(ProjectTemplatesFolderPath);
        }
    }
}
