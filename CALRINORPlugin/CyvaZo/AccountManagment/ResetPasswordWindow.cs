using Daltavio.Processes;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

namespace CyvaZo.AccountManagment
{
    /// <summary>
    /// Asks for the account's e-mail address and sends the request to reset its password; then returns to the login window.
    /// </summary>
    public abstract class ResetPasswordWindow : UIWindow
    {
        private readonly UIWindow m_LoginWindow;
        private readonly TextField m_EmailField;

        public ResetPasswordWindow(IReferenceProvider referenceProvider, VisualElement parent, UIWindow loginWindow)
            : base(referenceProvider, parent, UIWindowTransitions.BottomSideTransition, WindowStyles.Padding | WindowStyles.AlignCenter, "ResetPasswordWindow")
        {
            m_LoginWindow = loginWindow;
            IUIElementFactory ef = referenceProvider.ElementFactory;

            ef.CreateLabel(Content, "Forgot password", LabelStyles.WindowTitle, "ResetPasswordTitle");
            ef.CreateLabel(Content, "Enter the e-mail address of your account to get a link that resets your password.", LabelStyles.Label);
            m_EmailField = ef.CreateTextField(Content, "E-Mail", TextFieldStyles.DEFAULT, "ResetPasswordEmail");

            ef.CreateButton(Footer, "Back", ButtonStyles.TextButton, "ResetPasswordBackButton").clicked += BackToLogin;
            ef.CreateButton(Footer, "Reset password", ButtonStyles.Primary, "ResetPasswordButton").clicked += ResetPassword;
        }

        protected abstract Process CreateResetPasswordProcess(string email);

        private void ResetPassword()
        {
            string email = m_EmailField.value.Trim();
            // Only emptiness is checked; the backend decides whether the address is valid or
            // known.
            if (string.IsNullOrEmpty(email))
            {
                ReferenceProvider.PopupSystem.ShowInvalidInputPopup("E-Mail");
                return;
            }

            Process resetProcess = CreateResetPasswordProcess(email);
            resetProcess.onFinished += status =>
            {
                // On success the window returns to the login window. On failure it stays open, so
                // the address can be corrected and sent again.
                if (status == Process.ProcessStatus.Success)
                {
                    ReferenceProvider.PopupSystem.ShowOkPopup("Password reset", $"An e-mail to reset the password was sent to {email}.");
                    BackToLogin();
                }
                else
                    ReferenceProvider.PopupSystem.ShowErrorPopup("The request to reset the password failed.");
            };
            resetProcess.Start();
        }

        /// <summary>
        /// Reopens the login window instance passed to the constructor, not a new one.
        /// </summary>
        private void BackToLogin()
        {
            Close(UIWindowTransitions.BottomSideTransition);
            m_LoginWindow.Open();
        }
    }
}
