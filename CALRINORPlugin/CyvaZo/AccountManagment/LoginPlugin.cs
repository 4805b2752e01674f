using System;
using System.Reflection;
using Daltavio.Processes;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace CyvaZo.AccountManagment
{
    /// <summary>
    /// Base of a plugin that logs the user in to an account. Its setup shows the login window on the start screen, or logs
    /// in by itself with the credentials stored in the builder settings (auto-login). The logged-in state is the global
    /// parameter IsLoggedInParameterKey; logging out forgets the stored password and shows the login window again.
    /// </summary>
    public abstract class LoginPlugin : PluginBase, ILogin, ILocalization
    {
        public event Action<LoginWindow> onLoginWindowCreated;

        private LoginWindow m_LoginWindow = null;

        public virtual string LocalizationFolderName => "Localization";
        public abstract string IsLoggedInParameterKey { get; }
        protected abstract string MainLogoFilename { get; }
        protected virtual string AutoLoginLogoFilename => MainLogoFilename;
        protected virtual string TermsAndConditionFilename => "TermsAndConditions.txt";
        protected virtual bool IsAutoLoginEnabled => false;
        /// <summary>
        /// The default key derives from the concrete type name: a subclass FooPlugin stores
        /// "FooPlugin_USER_NAME". Renaming the class leaves earlier stored values unread.
        /// </summary>
        protected virtual string AutoLoginUserNameSettingsKeyName => GetType().Name + "_USER_NAME";
        protected virtual string AutoLoginPasswordSettingsKeyName => GetType().Name + "_PASSWORD";

        public bool IsLoggedIn => ReferenceProvider.GlobalParameters.ReadBool(IsLoggedInParameterKey);

        /// <summary>
        /// The login is shown only after the base setup process finishes, on any status, including
        /// failure.
        /// </summary>
        public override void CreateSetupProcess()
        {
            base.CreateSetupProcess();
            m_SetupProcess.onFinished += status => ShowLogin();
        }

        /// <summary>
        /// Only the password is cleared. The login window keeps the e-mail, and auto-login stops
        /// because it needs both values. The logout request is started but not awaited, so the
        /// local state changes at once.
        /// </summary>
        public void Logout()
        {
            CreateLogoutProcess().Start();
            ReferenceProvider.GlobalParameters.WriteBool(IsLoggedInParameterKey, false);
            ReferenceProvider.BuilderSettings.WriteString(AutoLoginPasswordSettingsKeyName, "");
            OpenLoginWindow();
        }

        protected abstract Process CreateLogoutProcess();

        protected abstract Process CreateLoginProcess(string username, string password);

        protected abstract LoginWindow CreateLoginWindow(IReferenceProvider referenceProvider, VisualElement parent,
            string isLoggedInParameterKey, Assembly assembly, string imageFilename, bool isAutoLoginEnabled,
            string autoLoginUserNameSettingsKeyName, string autoLoginPasswordSettingsKeyName);

        protected abstract CreateAccountWindow CreateCreateAccountWindow(IReferenceProvider referenceProvider, VisualElement parent,
            UIWindow loginWindow, Assembly assembly, string termsAndConditionFilename);

        protected abstract ResetPasswordWindow CreateResetPasswordWindow(IReferenceProvider referenceProvider, VisualElement parent, UIWindow loginWindow);

        protected abstract AutoLoginWindow CreateAutoLoginWindow(IReferenceProvider referenceProvider, VisualElement parent,
            Assembly assembly, string imageFilename);

        /// <summary>Logs in with the stored credentials if auto-login is on and they are there, else opens the login window.</summary>
        private void ShowLogin()
        {
            string userName = ReferenceProvider.BuilderSettings.ReadString(AutoLoginUserNameSettingsKeyName, "");
            string password = ReferenceProvider.BuilderSettings.ReadString(AutoLoginPasswordSettingsKeyName, "");
            // Auto-login needs the feature on and both stored values non-empty; otherwise the
            // normal login window opens.
            if (!IsAutoLoginEnabled || string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                OpenLoginWindow();
                return;
            }

            AutoLoginWindow autoLoginWindow = CreateAutoLoginWindow(ReferenceProvider, ReferenceProvider.StartUIRoot, Assembly, AutoLoginLogoFilename);
            autoLoginWindow.Open();
            Process loginProcess = CreateLoginProcess(userName, password);
            loginProcess.onFinished += status =>
            {
                // The auto-login window closes on every outcome. On failure the user falls back to
                // the manual login window, with the stored e-mail prefilled.
                autoLoginWindow.Close(UIWindowTransitions.BottomSideTransition);
                if (status == Process.ProcessStatus.Success)
                    ReferenceProvider.GlobalParameters.WriteBool(IsLoggedInParameterKey, true);
                else
                    OpenLoginWindow();
            };
            loginProcess.Start();
        }

        /// <summary>
        /// The login window and its handlers are created once and reused. Later calls, e.g. after
        /// logout, only reopen it, so onLoginWindowCreated fires at most once per plugin instance.
        /// </summary>
        private void OpenLoginWindow()
        {
            if (m_LoginWindow == null)
            {
                VisualElement parent = ReferenceProvider.StartUIRoot;
                m_LoginWindow = CreateLoginWindow(ReferenceProvider, parent, IsLoggedInParameterKey, Assembly, MainLogoFilename,
                    IsAutoLoginEnabled, AutoLoginUserNameSettingsKeyName, AutoLoginPasswordSettingsKeyName);
                m_LoginWindow.onCreateAccount += () =>
                {
                    m_LoginWindow.Close(UIWindowTransitions.BottomSideTransition);
                    // A new create-account or reset-password window is built on every click. Each
                    // gets the login window to return to.
                    CreateCreateAccountWindow(ReferenceProvider, parent, m_LoginWindow, Assembly, TermsAndConditionFilename).Open();
                };
                m_LoginWindow.onResetPassword += () =>
                {
                    m_LoginWindow.Close(UIWindowTransitions.BottomSideTransition);
                    CreateResetPasswordWindow(ReferenceProvider, parent, m_LoginWindow).Open();
                };
                onLoginWindowCreated?.Invoke(m_LoginWindow);
            }
            m_LoginWindow.Open();
        }
    }
}
