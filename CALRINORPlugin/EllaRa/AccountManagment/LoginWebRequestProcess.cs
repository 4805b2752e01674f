/*
 * Logs a user in against the backend. The constructor POSTs the email and password as JSON. On a
 * reply, OnSuccess parses the nested token reply and stores the access token, refresh token and
 * user id in CALRINORCommunicationSettings. It hands over to the base success handling only when
 * the reply's data part is present.
 */
using System;
using Newtonsoft.Json;
using Daltavio.Processes;
using Nuro.Web;
using UnityEngine;
using EllaRa.BackendCalls;

namespace EllaRa.AccountManagment
{
    internal class LoginWebRequestProcess : WebRequestProcess
    {
        /// <summary>
        /// Server message from the reply, set in either branch of OnSuccess; it stays null until a
        /// reply has been handled.
        /// </summary>
        public string ResultMessage => m_ResultMessage;
        private string m_ResultMessage = null;
        public LoginWebRequestProcess(string email, string password) : base("CALRINOR Login", CALRINORCommunicationSettings.CreateUri("micro_auth/oauth/login"))
        {
            m_Method = MethodTypes.POST;
            LoginSendMessage message = new LoginSendMessage() {email = email, password = password};
            m_Data = JsonConvert.SerializeObject(message);
        }
        protected override void OnSuccess(string requestResult)
        {
            // Expected shape: a message plus data holding accessToken, refreshToken and a nested
            // data object with email and id.
            LoginReceiveMessage tokens = JsonConvert.DeserializeObject<LoginReceiveMessage>(requestResult);
            if (tokens != null && tokens.data != null)
            {
                // Tokens are stored before the user id so that later CALRINOR requests have both
                // once login succeeds.
                CALRINORCommunicationSettings.SetAccessAndRefreshTokens(tokens.data.accessToken, tokens.data.refreshToken);
                CALRINORCommunicationSettings.SetUserId(tokens.data.data.id);
                this.m_ResultMessage = tokens.message;
                Debug.Log($"Logged in as: {tokens.data.data.email} with id {tokens.data.data.id}");
            }
            else
            {
                m_ResultMessage = tokens?.message;
                Debug.LogError("CALRINOR login failed to deserialize message: " + requestResult);
                // A reply without data counts as a failed login even though the HTTP call
                // succeeded. Returning here skips base.OnSuccess for this reply.
                m_Status = ProcessStatus.Faild;
                return;
            }
            base.OnSuccess(requestResult);
        }

        [Serializable]
        class LoginSendMessage
        {
            public string email;
            public string password;
        }

        [Serializable]
        class ResponseData
        {
            public string accessToken;
            public string refreshToken;
            public UserData data;
        }
        
        [Serializable]
        class UserData
        {
            public string email;
            public int id;
        }

        [Serializable]
        class LoginReceiveMessage : CALRINORResultMessageBase
        {
            public ResponseData data;
        }
    }
}
