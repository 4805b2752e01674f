/*
 * Deletes a stored file by sending DELETE to the file endpoint with the file's guid as the last
 * path segment. Errors go to the base handler and are then logged.
 */
using UnityEngine;
using UnityEngine.Networking;
using Daltavio.Processes;
using Newtonsoft.Json;

namespace EllaRa.BackendCalls
{
    public class CALRINORDeleteFileProcess : CALRINORWebRequest
    {
        public static readonly string BASE_URL = CALRINORCommunicationSettings.CreateUri("micro_file/file/");

        /// <summary>
        /// The guid is appended as-is, so a null or empty guid addresses the bare micro_file/file/
        /// path.
        /// </summary>
        public CALRINORDeleteFileProcess(string fileGuid) : base("DeleteFile", BASE_URL + fileGuid)
        {
            m_Method = MethodTypes.Delete;
        }

        protected override void OnError(UnityWebRequest.Result errorResult, string errorMessage)
        {
            base.OnError(errorResult, errorMessage);
            Debug.LogError("Error: " + errorMessage);
        }
    }
}
