/*
 * Adapts the shared account-management login plugin to the CALRINOR backend. It supplies CALRINOR
 * login, create-account and forgot-password windows, runs login and logout as web request
 * processes, and turns auto-login on with its own settings keys. Before the base setup runs, it
 * hooks the login-window event. The handler adds a fixed banner in the top-left of the start UI,
 * and the banner's background is a logo read from an embedded resource.
 */
using System.Reflection;
using Daltavio.Processes;
using Nuro.Web;
using CyvaZo.AccountManagment;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;
using EllaRa.BackendCalls;

namespace EllaRa.AccountManagment
{
    public class LoginPlugin : CyvaZo.AccountManagment.LoginPlugin
    {
        /// <summary>
        /// Public constant so other code can read the same logged-in flag key;
        /// IsLoggedInParameterKey hands it to the base class.
        /// </summary>
        public const string IS_LOGGED_IN_PARAMETER_KEY = "calrinorIsLoggedIn";
        
        public override PluginBase.PluginFeatureFlags Features => PluginFeatureFlags.AccountManagerBootstrapper | 
                                                                  PluginFeatureFlags.Localization |
                                                                  PluginFeatureFlags.AccountManager;
        public override string LocalizationFolderName => "Localization";
        public override string IsLoggedInParameterKey => IS_LOGGED_IN_PARAMETER_KEY;
        /// <summary>
        /// Both properties name the same embedded resource, so the normal login and auto-login
        /// screens show one image.
        /// </summary>
        protected override string MainLogoFilename => "EllaRa.EmbededFiles.CALRINORLogo.png";
        protected override string AutoLoginLogoFilename => "EllaRa.EmbededFiles.CALRINORLogo.png";
        protected override string TermsAndConditionFilename => base.TermsAndConditionFilename;
        protected override bool IsAutoLoginEnabled => true;
        /// <summary>
        /// Settings keys under which auto-login looks up the stored user name and password.
        /// </summary>
        protected override string AutoLoginUserNameSettingsKeyName => "CALRINOR_USER_NAME";
        protected override string AutoLoginPasswordSettingsKeyName => "CALRINOR_PASSWORD";
        private string EUFundedLogoFilename => "EllaRa.EmbededFiles.FundedByEU_Horizontal.png";

        public override void CreateSetupProcess()
        {
            // Attached before base.CreateSetupProcess so the handler is already subscribed to any
            // login window the base setup creates.
            onLoginWindowCreated += OnLoginWindowCreated;
            base.CreateSetupProcess();
        }

        #region Implementation of IAccountManagerBootstrapper

        protected override Process CreateLogoutProcess()
        {
            return new LogoutWebRequestProcess();
        }

        protected override LoginWindow CreateLoginWindow(IReferenceProvider referenceProvider, VisualElement parent,
            string isLoggedInParameterKey, Assembly assembly, string imageFilename, bool isAutoLoginEnabled,
            string autoLoginUserNameSettingsKeyName, string autoLoginPasswordSettingsKeyName)
        {
            return new CALRINORLoginWindow(referenceProvider, parent, isLoggedInParameterKey, assembly, imageFilename,
                isAutoLoginEnabled, autoLoginUserNameSettingsKeyName, autoLoginPasswordSettingsKeyName);
        }

        protected override CreateAccountWindow CreateCreateAccountWindow(IReferenceProvider referenceProvider, VisualElement parent,
            UIWindow loginWindow, Assembly assembly, string termsAndConditionFilename)
        {
            return new CALRINORCreateAccountWindow(referenceProvider, parent, loginWindow, assembly, termsAndConditionFilename);
        }

        protected override ResetPasswordWindow CreateResetPasswordWindow(IReferenceProvider referenceProvider, VisualElement parent, UIWindow loginWindow)
        {
            return new CALRINORForgotPasswordWindow(referenceProvider, parent, loginWindow);
        }

        private void OnLoginWindowCreated(LoginWindow loginWindow)
        {
            // Create EU Info bar on login screen
            var container = ReferenceProvider.ElementFactory.CreateContainer(ReferenceProvider.StartUIRoot,
                ContainerStyles.SubSection, "Funded_By_EU", "");
            // The logo loads asynchronously while the banner is placed and sized right away. The
            // banner gets its background only on success, so if loading fails an empty 413 by 92
            // box stays at the top-left of the start UI root.
            var loadImageProcess = new LoadTextureFromDllProcess(Assembly, EUFundedLogoFilename);
            loadImageProcess.onFinished += status =>
            {
                if (status == Process.ProcessStatus.Succeded)
                {
                    container.style.backgroundImage = new StyleBackground(loadImageProcess.Result);
                }
            };
            loadImageProcess.Start();
            container.style.position = Position.Absolute;
            container.style.top = 0;
            container.style.left = 0;
            container.style.width = 413;
            container.style.height = 92;
        }
        
        /// <summary>
        /// The user name typed in the login window is sent as the email field of the login request.
        /// </summary>
        protected override Process CreateLoginProcess(string username, string password) => new LoginWebRequestProcess(username, password);
        
        protected override AutoLoginWindow CreateAutoLoginWindow(IReferenceProvider referenceProvider, VisualElement parent,
            Assembly assembly, string imageFilename)
        {
            // Reuses the base AutoLoginWindow and gives it a fixed title.
            return new AutoLoginWindow(referenceProvider, parent, assembly, imageFilename, "Auto Login");
        }

        #endregion
    }
}
