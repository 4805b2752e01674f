/*
 * Web request process that POSTs a JSON body holding only the given email to the backend's
 * forgot-password endpoint.
 */
using System;
using Newtonsoft.Json;
using Daltavio.Processes;
using Nuro.Web;
using UnityEngine;
using EllaRa.BackendCalls;

namespace EllaRa.AccountManagment
{
    public class ForgotPasswordWebRequest : WebRequestProcess
    {
        public ForgotPasswordWebRequest(string email) : base("CALRINOR Forgot Password", CALRINORCommunicationSettings.CreateUri("micro_auth/oauth/forgot-password"))
        {
            m_Method = MethodTypes.POST;
            // Serialized as {"email": "..."}; nothing else goes in the body.
            LogoutSendMessage message = new LogoutSendMessage() {email = email};
            m_Data = JsonConvert.SerializeObject(message);
        }

        [Serializable]
        class LogoutSendMessage
        {
            public string email;
        }
    }
}
