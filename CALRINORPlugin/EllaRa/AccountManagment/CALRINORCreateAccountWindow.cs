/*
 * Plugs the account-creation window into the backend by overriding only its process factory. The
 * base window collects the form fields and, when it needs a process, this subclass returns a
 * CyvaZo CreateAccountProcess built from the first name, last name, email and password in that
 * order.
 */
using UnityEngine.Networking;
using Nuro.Platform.Common;
using Daltavio.Processes;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Architecture;
using WorldBuilder.Plugins;
using WorldBuilder.UI;
using Newtonsoft.Json;
using CyvaZo.Common;
using CyvaZo.AccountManagment;

namespace EllaRa.AccountManagment
{
    class CALRINORCreateAccountWindow : CreateAccountWindow
    {
        /// <summary>
        /// Every argument goes straight to the base window; this subclass keeps no state of its
        /// own.
        /// </summary>
        public CALRINORCreateAccountWindow(IReferenceProvider referenceProvider, VisualElement parent, UIWindow loginWindow, Assembly assembly, string termsAndConditionFilename) : base(referenceProvider, parent, loginWindow, assembly, termsAndConditionFilename)
        {
        }

        protected override Process CreateCreateAccountProcess(string firstName, string lastName, string email, string password)
        {
            return new CyvaZo.AccountManagment.CreateAccountProcess(firstName, lastName, email, password);
        }
    }
}
