/*
 * Creates the CALRINOR shop button that opens the shop URL, loading the embedded small logo once
 * and caching it in a static field for later calls.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;
using EllaRa.BackendCalls;
using Daltavio.Processes;

namespace EllaRa.UI
{
    public static class CALRINOR_UIFactory
    {
        private static Texture2D m_Logo = null;

        /// <summary>
        /// When the logo is cached, the button is built and returned at once. Otherwise the logo
        /// load starts, null is returned, and the button is added to parent later from the
        /// callback; if the load fails, no button is created. Each call made before the first load
        /// finishes starts its own load.
        /// </summary>
        public static Button CreateShopButton(IReferenceProvider referenceProvider, VisualElement parent)
        {
            if (m_Logo != null)
                return CreateShopButton(referenceProvider, parent, m_Logo);

            LoadTextureFromDllProcess loadProcess = new LoadTextureFromDllProcess(System.Reflection.Assembly.GetAssembly(typeof(CALRINOR_UIFactory)), LOGO_FILENAME);
            loadProcess.onFinished += (Process.ProcessStatus status) =>
            {
                if (status == Process.ProcessStatus.success)
                {
                    m_Logo = loadProcess.Result;
                    CreateShopButton(referenceProvider, parent, m_Logo);
                }
            };

            loadProcess.Start();
            return null;
        }

        /// <summary>
        /// Builds the button with the given logo, so callers that already hold a texture can use it
        /// directly.
        /// </summary>
        public static Button CreateShopButton(IReferenceProvider referenceProvider, VisualElement parent, Texture2D logo)
        {
            Button button = referenceProvider.ElementFactory.CreateButton(parent,
              "CALRINOR Shop",
              ButtonStyles.Primary | ButtonStyles.Small | ButtonStyles.Tireless,
              "ShopButton",
              null,
              logo);
            // Clicking opens ShopUrl in the system's default browser.
            button.clicked += () => Application.OpenURL(CALRINORCommunicationSettings.ShopUrl);

            return button;
        }

        const string LOGO_FILENAME = "EllaRa.EmbededFiles.CALRINORBlackSmall.png";
    }
}
