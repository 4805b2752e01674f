/*
 * Base for the backend calls here. At construction it adds a Bearer Authorization header from the
 * shared access token. It also defines the status, message and request id fields shared by JSON
 * replies.
 */
using UnityEngine;
using UnityEngine.Networking;
using Daltavio.Processes;
using Newtonsoft.Json;

namespace EllaRa.BackendCalls
{
    [System.Serializable]
    class CALRINORResultMessageBase
    {
        public string status;
        public string message;
        public string requestId;
    }

    public class CALRINORWebRequest : WebRequestProcess
    {
        public CALRINORWebRequest(string name, string uri) : base(name, uri)
        {
            // The token is read once, here, so a later token change doesn't reach requests already
            // built.
            m_Headers.Add("Authorization", $"Bearer {CALRINORCommunicationSettings.AccessToken}");
        }
    }
}
