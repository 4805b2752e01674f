/*
 * Sends one UnityWebRequest and turns its outcome into the process status. Both ProcessFunc and
 * ExecuteWebRequest go through SendWebRequest. It builds the request with CreateWebRequest, polls
 * it each frame for progress, and then hands the answer to OnSuccess or OnError. Subclasses swap
 * the download handler or the callbacks, and the status fallbacks after the callbacks cover
 * overrides that set no status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Daltavio.Processes
{
    /// <summary>
    /// Sends one web request: m_Data as a JSON body, or m_Multipart as a multipart form, with m_Headers.
    /// The answer goes to OnSuccess, a failure to OnError; the status follows unless they set it themselves.
    /// </summary>
    public class WebRequestProcess : Process
    {
        /// <summary>The request methods; the files spell them in two ways, the names of one method share its value.</summary>
        public enum MethodTypes
        {
            GET = 0,
            POST = 1,
            PUT = 2,
            DELETE = 3,
            PATCH = 4,

            Get = GET,
            Post = POST,
            Delete = DELETE,
            Patch = PATCH
        }

        protected string m_Uri;
        protected MethodTypes m_Method = MethodTypes.GET;
        protected string m_Data;
        protected Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        protected List<IMultipartFormSection> m_Multipart;
        protected string m_Result;

        public string Result => m_Result;

        public WebRequestProcess(string name, string uri, Sprite icon = null) : base(name, icon)
        {
            m_Uri = uri;
        }

        public WebRequestProcess(MethodTypes method, string name, string uri, string data, Dictionary<string, string> headers) : this(name, uri)
        {
            m_Method = method;
            m_Data = data;

            // The headers are copied, so later changes to the caller's dictionary do not reach the
            // request.
            if (headers != null)
                m_Headers = new Dictionary<string, string>(headers);
        }

        /// <summary>Sends the request without starting the process; onDone gets the status.</summary>
        public void ExecuteWebRequest(Action<ProcessStatus> onDone)
        {
            // Runs on the manager's coroutine directly, not through Process.Run: the process is
            // not listed as running, IsFinished stays false and onFinished is not raised, though
            // m_Status is still set.
            ProcessManager.Instance.StartCoroutine(ExecuteWebRequestRoutine(onDone));
        }

        protected override IEnumerator ProcessFunc()
        {
            yield return SendWebRequest();
        }

        protected virtual DownloadHandler CreateDownloadHandler()
        {
            return new DownloadHandlerBuffer();
        }

        protected virtual void OnSuccess(string requestResult)
        {
            m_Result = requestResult;
            m_Status = ProcessStatus.Success;
        }

        protected virtual void OnError(UnityWebRequest.Result errorResult, string errorMessage)
        {
            m_Status = ProcessStatus.Faild;
            Debug.LogWarning($"{Name}: {errorResult} {errorMessage} ({m_Uri})");
        }

        private IEnumerator ExecuteWebRequestRoutine(Action<ProcessStatus> onDone)
        {
            yield return SendWebRequest();
            onDone?.Invoke(m_Status);
        }

        private IEnumerator SendWebRequest()
        {
            using (UnityWebRequest request = CreateWebRequest())
            {
                UnityWebRequestAsyncOperation operation = request.SendWebRequest();

                while (!operation.isDone)
                {
                    // Progress follows the download only, so a request with a large body and a
                    // small answer stays low while it uploads.
                    ChangeProgress(request.downloadProgress);
                    yield return null;
                }

                if (request.result == UnityWebRequest.Result.Success)
                {
                    // With a file handler the answer is already on disk and its text is not read,
                    // so OnSuccess gets null.
                    OnSuccess(request.downloadHandler is DownloadHandlerFile ? null : request.downloadHandler?.text);

                    // Without this fallback, an override that sets no status would leave
                    // ExecuteWebRequest callers with None.
                    if (m_Status == ProcessStatus.None)
                        m_Status = ProcessStatus.Success;
                }
                else
                {
                    OnError(request.result, request.error);

                    if (m_Status == ProcessStatus.None)
                        m_Status = ProcessStatus.Faild;
                }
            }
        }

        private UnityWebRequest CreateWebRequest()
        {
            // Aliases share values, so ToString may give "Post" rather than "POST"; upper-casing
            // yields the HTTP verb either way.
            string method = m_Method.ToString().ToUpperInvariant();
            UnityWebRequest request;

            // A multipart form takes precedence over m_Data. Post builds the form body, and the
            // method is then overwritten, so a PUT form also works.
            if (m_Multipart != null)
            {
                request = UnityWebRequest.Post(m_Uri, m_Multipart);
                request.method = method;
            }
            else
            {
                UploadHandler uploadHandler = null;

                // Without m_Data there is no upload handler, so the request carries no body.
                if (m_Data != null)
                    uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(m_Data)) { contentType = "application/json" };

                request = new UnityWebRequest(m_Uri, method, null, uploadHandler);
            }

            // Replaces the handler that UnityWebRequest.Post created, so subclasses decide where
            // the answer goes in both branches.
            request.downloadHandler = CreateDownloadHandler();

            foreach (KeyValuePair<string, string> header in m_Headers)
                request.SetRequestHeader(header.Key, header.Value);

            return request;
        }
    }
}
