using System.Reflection;
using Daltavio.Processes;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace CyvaZo.AccountManagment
{
    /// <summary>
    /// Shared by the login and auto-login windows, so both show the logo the same way.
    /// </summary>
    static class AccountWindowHelper
    {
        /// <summary>Shows the image embedded in the plugin's DLL at the top of an account window.</summary>
        public static void CreateLogo(IReferenceProvider referenceProvider, VisualElement parent, Assembly assembly, string imageFilename)
        {
            VisualElement logo = referenceProvider.ElementFactory.CreateContainer(parent, ContainerStyles.NONE, "Logo");
            var loadProcess = new LoadTextureFromDllProcess(assembly, imageFilename);
            // The texture loads asynchronously. The logo container stays empty until loading
            // succeeds, and stays empty if it fails.
            loadProcess.onFinished += status =>
            {
                if (status == Process.ProcessStatus.Success)
                    logo.style.backgroundImage = new StyleBackground(loadProcess.Result);
            };
            loadProcess.Start();
        }
    }
}
