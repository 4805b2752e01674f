/*
 * Supplies project templates from the Templates folder under Unity's streaming assets path, by
 * returning a lookup process built on that path with its trailing slash.
 */
using UnityEngine;
using WorldBuilder.Core.Processes;
using WorldBuilder.Plugins;

namespace CyvaZo.Templates
{
    public class BuiltInProjectTemplateProvider : PluginBase, IProjectTemplateProvider
    {
        #region Base Members
        public override PluginFeatureFlags Features => PluginFeatureFlags.ProjectTemplateProviding;
        #endregion

        #region Base Functions
        public GetProjectTemplatePathProcess CreateGetProjectTemplatePathProcess()
        {
            return new GetProjectTemplatePathProcess(Application.streamingAssetsPath + "/Templates/");
        }
        #endregion
    }
}
