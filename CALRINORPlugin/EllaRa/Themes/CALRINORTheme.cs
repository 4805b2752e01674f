/*
 * Theme plugin whose setup loads the embedded logo and, if the load succeeds, turns off theme
 * selection so the user cannot pick another theme.
 */
using UnityEngine;
using Daltavio.Processes;
using WorldBuilder.Plugins;

namespace EllaRa.Themes
{
    public class ThemePlugin : PluginBase, ITheme
    {
        public override PluginFeatureFlags Features => PluginFeatureFlags.Theme;

        public string ThemeName => "CALRINORTheme";

        public override void CreateSetupProcess()
        {
            LoadTextureFromDllProcess loadProcess = new LoadTextureFromDllProcess(Assembly, LOGO_FILENAME);
            loadProcess.onFinished += (Process.ProcessStatus status) =>
            {
                if (status == Process.ProcessStatus.success)
                {
                    ReferenceProvider.ThemeLoader.DontAllowThemeSelection();
                }
            };
            // The load becomes the plugin's setup process and is not started here. The base setup
            // is not called, and the loaded texture itself is not kept.
            m_SetupProcess = loadProcess;
        }

        const string LOGO_FILENAME = "EllaRa.EmbededFiles.CALRINORLogo.png";
        const string HORIZONTAL_LOGO_FILENAME = "EllaRa.EmbededFiles.CALRINORHorizontalLogo.png";
    }
}
