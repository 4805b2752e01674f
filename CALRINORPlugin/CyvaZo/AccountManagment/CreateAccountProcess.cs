using System;
using Daltavio.Processes;
using EllaRa.BackendCalls;
using Newtonsoft.Json;

namespace CyvaZo.AccountManagment
{
    /// <summary>
    /// Registers a new account at the backend the plugin logs in to (micro_auth/oauth/register). The answer's status says
    /// whether it was created; its message says why not.
    /// </summary>
    public class CreateAccountProcess : WebRequestProcess
    {
        private string m_ResultMessage = null;

        public string ResultMessage => m_ResultMessage;

        public CreateAccountProcess(string firstName, string lastName, string email, string password)
            : base("Create Account", CALRINORCommunicationSettings.CreateUri("micro_auth/oauth/register"))
        {
            m_Method = MethodTypes.POST;
            m_Headers.Add("Accept", "application/json, text/plain, */*");
            // The field names are serialized as written, so they are the JSON keys the backend
            // receives: firstName, lastName, email, password.
            m_Data = JsonConvert.SerializeObject(new CreateAccountMessage() { firstName = firstName, lastName = lastName, email = email, password = password });
        }

        /// <summary>
        /// An HTTP success still fails unless the answer's status is "success". An answer that
        /// deserializes to null leaves ResultMessage null and the status failed.
        /// </summary>
        protected override void OnSuccess(string requestResult)
        {
            m_Result = requestResult;
            CALRINORResultMessageBase result = JsonConvert.DeserializeObject<CALRINORResultMessageBase>(requestResult);
            m_ResultMessage = result?.message;
            m_Status = result?.status == "success" ? ProcessStatus.Success : ProcessStatus.Faild;
        }

        [Serializable]
        class CreateAccountMessage
        {
            public string firstName;
            public string lastName;
            public string email;
            public string password;
        }
    }
}
