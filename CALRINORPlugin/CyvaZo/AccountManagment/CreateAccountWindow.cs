using System.IO;
using System.Reflection;
using Daltavio.Processes;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

namespace CyvaZo.AccountManagment
{
    /// <summary>
    /// Creates an account: name, e-mail address, password and the acceptance of the terms and conditions (shown from the
    /// text file embedded in the plugin's DLL, if it has one). Then returns to the login window with the e-mail filled in.
    /// </summary>
    public abstract class CreateAccountWindow : UIWindow
    {
        private readonly UIWindow m_LoginWindow;
        private readonly TextField m_FirstNameField;
        private readonly TextField m_LastNameField;
        private readonly TextField m_EmailField;
        private readonly TextField m_PasswordField;
        private readonly Toggle m_AcceptTermsToggle;

        /// <summary>
        /// termsAndConditionFilename is a manifest resource name. With a null assembly or no such
        /// resource, the terms label is left out, but the accept toggle is still shown.
        /// </summary>
        public CreateAccountWindow(IReferenceProvider referenceProvider, VisualElement parent, UIWindow loginWindow, Assembly assembly, string termsAndConditionFilename)
            : base(referenceProvider, parent, UIWindowTransitions.BottomSideTransition, WindowStyles.Padding | WindowStyles.AlignCenter, "CreateAccountWindow")
        {
            m_LoginWindow = loginWindow;
            IUIElementFactory ef = referenceProvider.ElementFactory;

            ef.CreateLabel(Content, "Create account", LabelStyles.WindowTitle, "CreateAccountTitle");
            m_FirstNameField = ef.CreateTextField(Content, "First name", TextFieldStyles.DEFAULT, "CreateAccountFirstName");
            m_LastNameField = ef.CreateTextField(Content, "Last name", TextFieldStyles.DEFAULT, "CreateAccountLastName");
            m_EmailField = ef.CreateTextField(Content, "E-Mail", TextFieldStyles.DEFAULT, "CreateAccountEmail");
            m_PasswordField = ef.CreateTextField(Content, "Password", TextFieldStyles.DEFAULT, "CreateAccountPassword");
            m_PasswordField.isPasswordField = true;

            // The `?? ""` keeps GetManifestResourceStream from getting null, which would throw.
            // The using disposes the stream after it has been read.
            using (Stream terms = assembly?.GetManifestResourceStream(termsAndConditionFilename ?? ""))
            {
                if (terms != null)
                    ef.CreateLabel(Content, new StreamReader(terms).ReadToEnd(), LabelStyles.Label, "CreateAccountTerms");
            }
            m_AcceptTermsToggle = ef.CreateToggle(Content, "I accept the terms and conditions", false, ToggleStyles.DEFAULT, "CreateAccountAcceptTerms");

            ef.CreateButton(Footer, "Back", ButtonStyles.TextButton, "CreateAccountBackButton").clicked += BackToLogin;
            ef.CreateButton(Footer, "Create account", ButtonStyles.Primary, "CreateAccountSubmitButton").clicked += CreateAccount;
        }

        protected abstract Process CreateCreateAccountProcess(string firstName, string lastName, string email, string password);

        private void CreateAccount()
        {
            // Names and e-mail are trimmed before sending. The password is sent exactly as typed,
            // spaces included.
            string email = m_EmailField.value.Trim();
            // Names are checked untrimmed with IsNullOrWhiteSpace, and the e-mail after trimming.
            // Both reject input made only of spaces.
            if (string.IsNullOrWhiteSpace(m_FirstNameField.value) || string.IsNullOrWhiteSpace(m_LastNameField.value) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(m_PasswordField.value))
            {
                ReferenceProvider.PopupSystem.ShowErrorPopup("Please fill in all fields.");
                return;
            }
            if (!m_AcceptTermsToggle.value)
            {
                ReferenceProvider.PopupSystem.ShowErrorPopup("Please accept the terms and conditions.");
                return;
            }

            Process createProcess = CreateCreateAccountProcess(m_FirstNameField.value.Trim(), m_LastNameField.value.Trim(), email, m_PasswordField.value);
            createProcess.onFinished += status =>
            {
                if (status == Process.ProcessStatus.Success)
                {
                    // On success the e-mail is filled into the login window. The cast is needed
                    // because the field is a UIWindow; a window of any other type gets nothing
                    // filled in.
                    ReferenceProvider.PopupSystem.ShowOkPopup("Account created", $"The account {email} was created. You can log in now.");
                    (m_LoginWindow as LoginWindow)?.SetEmail(email);
                    BackToLogin();
                }
                else
                {
                    // Only a CreateAccountProcess carries the backend's message. Other processes
                    // from the factory fall back to the generic text.
                    string message = (createProcess as CreateAccountProcess)?.ResultMessage;
                    ReferenceProvider.PopupSystem.ShowErrorPopup(string.IsNullOrEmpty(message) ? "The account could not be created." : message);
                }
            };
            createProcess.Start();
        }

        /// <summary>
        /// Used by the Back button and after a successful creation. It reopens the same login
        /// window instance that was passed in.
        /// </summary>
        private void BackToLogin()
        {
            Close(UIWindowTransitions.BottomSideTransition);
            m_LoginWindow.Open();
        }
    }
}
