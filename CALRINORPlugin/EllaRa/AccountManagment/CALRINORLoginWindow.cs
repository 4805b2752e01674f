/*
 * Backend-specific login window that answers three overrides of the base LoginWindow. It gives the
 * external registration link from the shared communication settings, builds a
 * LoginWebRequestProcess from the entered credentials, and on failure prefers the message the
 * server returned over the base window's handling.
 */
using Nuro.Platform.Common;
using Daltavio.Processes;
using CyvaZo.AccountManagment;
using CyvaZo.Common;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;
using EllaRa.BackendCalls;

namespace EllaRa.AccountManagment
{
    class CALRINORLoginWindow : LoginWindow
    {
        protected override string ExternalCreateAccountUrl
        {
            // Registration shares the base URI with home and shop, so pointing the settings at
            // another backend moves this link too.
            get => CALRINORCommunicationSettings.RegistrationUrl;
        }

        public CALRINORLoginWindow(IReferenceProvider referenceProvider, VisualElement parent, string isLoggedInParameterKey, Assembly assembly, string imageFilename, bool isAutoLoginEnabled, string autoLoginUserNameSettingsKeyName, string autoLoginPasswordSettingsKeyName) : 
            base(referenceProvider, parent, isLoggedInParameterKey, assembly, imageFilename, isAutoLoginEnabled, autoLoginUserNameSettingsKeyName, autoLoginPasswordSettingsKeyName)
        {
        }

        protected override Process CreateLoginProcess(string email, string password)
        {
            return new LoginWebRequestProcess(email, password);
        }

        protected override void HandleFailedLogin(Process loginProcess)
        {
            LoginWebRequestProcess wrProcess = loginProcess as LoginWebRequestProcess;
            // The base handling runs when the process is another type or its ResultMessage is null
            // or empty. Otherwise that message is shown as an error popup.
            if (wrProcess == null || string.IsNullOrEmpty(wrProcess.ResultMessage))
                base.HandleFailedLogin(loginProcess);
            else
            {
                PopupSystem.ShowErrorPopup(wrProcess.ResultMessage);
            }
        }
    }
}
