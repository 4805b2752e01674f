using System;
using System.IO;
using Daltavio.Processes;
using UnityEngine;
using UnityEngine.Networking;

namespace WorldBuilder.Core.Processes
{
    /// <summary>Loads an image from a URL or a local file path into ResultTexture.</summary>
    public class DownloadImageWebRequestProcess : WebRequestProcess
    {
        /// <summary>
        /// Assigned only in CreateDownloadHandler, which the request calls before OnSuccess can
        /// read the texture here.
        /// </summary>
        private DownloadHandlerTexture m_DownloadHandler;
        private Texture2D m_ResultTexture;

        public Texture2D ResultTexture => m_ResultTexture;

        public DownloadImageWebRequestProcess(string name, string path, Sprite icon = null) : base(name, ToUri(path), icon) { }

        protected override DownloadHandler CreateDownloadHandler()
        {
            m_DownloadHandler = new DownloadHandlerTexture();
            return m_DownloadHandler;
        }

        protected override void OnSuccess(string requestResult)
        {
            // ResultTexture stays null until a request succeeds.
            m_ResultTexture = m_DownloadHandler.texture;
            base.OnSuccess(requestResult);
        }

        /// <summary>
        /// Turns a local path into an absolute file URI, resolving relative paths against the
        /// current directory. Null, empty strings and anything already holding "://" pass through
        /// unchanged.
        /// </summary>
        private static string ToUri(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Contains("://"))
                return path;

            return new Uri(Path.GetFullPath(path)).AbsoluteUri;
        }
    }
}
