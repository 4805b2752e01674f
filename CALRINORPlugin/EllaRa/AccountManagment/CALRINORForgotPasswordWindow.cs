/*
 * Specialises the password-reset window so that, whenever the base window needs a reset process
 * for an email address, it gets a ForgotPasswordWebRequest for that address.
 */
using Nuro.Platform.Common;
using Daltavio.Processes;
using CyvaZo.AccountManagment;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace EllaRa.AccountManagment
{
    class CALRINORForgotPasswordWindow : ResetPasswordWindow
    {
        public CALRINORForgotPasswordWindow(IReferenceProvider referenceProvider, VisualElement parent, UIWindow loginWindow) : base(referenceProvider, parent, loginWindow)
        {
        }

        protected override Process CreateResetPasswordProcess(string email)
        {
            return new ForgotPasswordWebRequest(email);
        }
    }
}
