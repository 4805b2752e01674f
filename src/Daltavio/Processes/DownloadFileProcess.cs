namespace Daltavio.Processes
{
    /// <summary>Downloads a URL into a file (see DownloadFileWebRequestProcess).</summary>
    public class DownloadFileProcess : DownloadFileWebRequestProcess
    {
        /// <summary>
        /// The name shown for the process is "Download " followed by the URL.
        /// </summary>
        public DownloadFileProcess(string url, string filePath) : base("Download " + url, url, filePath) { }
    }
}
