using System;
using System.Reflection;
using Daltavio.Processes;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

namespace CyvaZo.AccountManagment
{
    /// <summary>
    /// The login window on the start screen: e-mail and password, the login button, links to create an account (here or on
    /// the website) and to reset the password. A successful login sets the logged-in parameter and, when the user wants to
    /// stay logged in, stores the credentials for the auto-login.
    /// </summary>
    public abstract class LoginWindow : UIWindow
    {
        public event Action onCreateAccount;
        public event Action onResetPassword;

        private readonly string m_IsLoggedInParameterKey;
        private readonly string m_AutoLoginUserNameSettingsKeyName;
        private readonly string m_AutoLoginPasswordSettingsKeyName;
        private readonly TextField m_EmailField;
        private readonly TextField m_PasswordField;
        private readonly Toggle m_StayLoggedInToggle;

        protected IPopupSystem PopupSystem => ReferenceProvider.PopupSystem;

        /// <summary>The website where an account can be created; no link is shown without one.</summary>
        protected virtual string ExternalCreateAccountUrl => null;

        /// <summary>
        /// The e-mail field is prefilled from the stored user name, so it reappears after a logout,
        /// which clears only the password.
        /// </summary>
        public LoginWindow(IReferenceProvider referenceProvider, VisualElement parent, string isLoggedInParameterKey, Assembly assembly,
            string imageFilename, bool isAutoLoginEnabled, string autoLoginUserNameSettingsKeyName, string autoLoginPasswordSettingsKeyName)
            : base(referenceProvider, parent, UIWindowTransitions.BottomSideTransition, WindowStyles.Padding | WindowStyles.AlignCenter, "LoginWindow")
        {
            m_IsLoggedInParameterKey = isLoggedInParameterKey;
            m_AutoLoginUserNameSettingsKeyName = autoLoginUserNameSettingsKeyName;
            m_AutoLoginPasswordSettingsKeyName = autoLoginPasswordSettingsKeyName;
            IUIElementFactory ef = referenceProvider.ElementFactory;

            AccountWindowHelper.CreateLogo(referenceProvider, Content, assembly, imageFilename);
            ef.CreateLabel(Content, "Login", LabelStyles.WindowTitle, "LoginTitle");
            m_EmailField = ef.CreateTextField(Content, "E-Mail", TextFieldStyles.DEFAULT, "LoginEmail");
            m_EmailField.value = referenceProvider.BuilderSettings.ReadString(autoLoginUserNameSettingsKeyName, "");
            m_PasswordField = ef.CreateTextField(Content, "Password", TextFieldStyles.DEFAULT, "LoginPassword");
            m_PasswordField.isPasswordField = true;
            // Without auto-login the toggle is never created and stays null; the login handler
            // checks for that.
            if (isAutoLoginEnabled)
                m_StayLoggedInToggle = ef.CreateToggle(Content, "Stay logged in", false, ToggleStyles.DEFAULT, "LoginStayLoggedIn");

            ef.CreateButton(Footer, "Login", ButtonStyles.Primary, "LoginButton").clicked += Login;
            ef.CreateButton(Footer, "Forgot password?", ButtonStyles.TextButton, "ForgotPasswordButton").clicked += () => onResetPassword?.Invoke();
            ef.CreateButton(Footer, "Create account", ButtonStyles.TextButton, "CreateAccountButton").clicked += () => onCreateAccount?.Invoke();
            // This virtual property is read in the constructor, before any subclass constructor
            // body runs, so an override must not depend on subclass fields.
            if (!string.IsNullOrEmpty(ExternalCreateAccountUrl))
                ef.CreateButton(Footer, "Register on the website", ButtonStyles.TextButton, "ExternalCreateAccountButton").clicked += () => Application.OpenURL(ExternalCreateAccountUrl);
        }

        /// <summary>Fills in the e-mail address (after an account was created).</summary>
        public void SetEmail(string email)
        {
            m_EmailField.value = email;
            m_PasswordField.value = "";
        }

        protected abstract Process CreateLoginProcess(string email, string password);

        /// <summary>
        /// Called on any non-success status. An override can read details from the process, which
        /// is the one CreateLoginProcess returned.
        /// </summary>
        protected virtual void HandleFailedLogin(Process loginProcess)
        {
            PopupSystem.ShowErrorPopup("Login failed. Please check your e-mail address and password.");
        }

        private void Login()
        {
            string email = m_EmailField.value.Trim();
            // The password is not trimmed. It is sent, and if chosen stored, exactly as typed.
            string password = m_PasswordField.value;
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                PopupSystem.ShowErrorPopup("Please enter your e-mail address and password.");
                return;
            }

            Process loginProcess = CreateLoginProcess(email, password);
            loginProcess.onFinished += status =>
            {
                if (status != Process.ProcessStatus.Success)
                {
                    HandleFailedLogin(loginProcess);
                    return;
                }

                // Credentials are stored only after a successful login, and only when the toggle
                // exists and is on.
                if (m_StayLoggedInToggle != null && m_StayLoggedInToggle.value)
                {
                    ReferenceProvider.BuilderSettings.WriteString(m_AutoLoginUserNameSettingsKeyName, email);
                    ReferenceProvider.BuilderSettings.WriteString(m_AutoLoginPasswordSettingsKeyName, password);
                }
                // Clears the password so that reopening the window, e.g. after logout, shows an
                // empty password field.
                m_PasswordField.value = "";
                ReferenceProvider.GlobalParameters.WriteBool(m_IsLoggedInParameterKey, true);
                Close(UIWindowTransitions.BottomSideTransition);
            };
            loginProcess.Start();
        }
    }
}
