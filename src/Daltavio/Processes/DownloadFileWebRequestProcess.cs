using System.IO;
using UnityEngine.Networking;

namespace Daltavio.Processes
{
    /// <summary>Downloads a URL (http(s) or file://) into a file; its folder is created. A failed download leaves no file.</summary>
    public class DownloadFileWebRequestProcess : WebRequestProcess
    {
        private readonly string m_FilePath;

        public DownloadFileWebRequestProcess(string name, string url, string filePath) : base(name, url)
        {
            m_FilePath = filePath;
        }

        protected override DownloadHandler CreateDownloadHandler()
        {
            // GetFullPath is used so that a bare file name resolves to the working folder instead
            // of an empty folder name.
            string folder = Path.GetDirectoryName(Path.GetFullPath(m_FilePath));
            Directory.CreateDirectory(folder);

            // removeFileOnAbort covers aborted requests; other failures are handled in OnError.
            return new DownloadHandlerFile(m_FilePath) { removeFileOnAbort = true };
        }

        protected override void OnError(UnityWebRequest.Result errorResult, string errorMessage)
        {
            if (File.Exists(m_FilePath))
                File.Delete(m_FilePath);

            // The base call sets the Faild status and logs the error.
            base.OnError(errorResult, errorMessage);
        }
    }
}
