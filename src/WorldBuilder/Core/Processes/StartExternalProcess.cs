/*
 * Runs an external program as one step of the Process framework: the coroutine launches it, then
 * finishes after a one-second wait. The working directory is the executable's folder, and an
 * optional callback fires when the program exits. Launch errors are logged and mark the step
 * failed instead of throwing.
 */
using UnityEngine;
using System.Collections;
using Daltavio.Processes;
using System.IO;

namespace WorldBuilder.Core.Processes
{
    public class StartExternalProcess : Process
    {
        private string m_ExternalProcessPath;
        private string m_Arguments;

        private System.Diagnostics.Process m_Process;
        public System.Diagnostics.Process Process { get { return m_Process; } }

        private System.Action m_ExitCallback;

        public StartExternalProcess (string externalProcessPath, string arguments, System.Action exitCallback) : base($"Start External Process: {externalProcessPath}\nWith arguments: {arguments}")
        {
            m_ExternalProcessPath = externalProcessPath;
            m_Arguments = arguments;
            m_ExitCallback = exitCallback;
        }

        protected override IEnumerator ProcessFunc ()
        {
            StartApplication(m_ExternalProcessPath, m_Arguments);
            // The step ends after this fixed delay whether or not the launched program is still
            // running.
            yield return new WaitForSeconds(1f);
        }

        private void StartApplication (string filePath, string arguments)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(filePath, arguments);
                // Resolving the full path first lets a relative path still yield its folder.
                startInfo.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(filePath));
                startInfo.UseShellExecute = false;

                m_Process = new System.Diagnostics.Process();
                m_Process.StartInfo = startInfo;

                if (m_ExitCallback != null)
                {
                    // Exited is raised only with this flag set, and its handler runs on a
                    // thread-pool thread, not Unity's main thread.
                    m_Process.EnableRaisingEvents = true;
                    m_Process.Exited += (obj, args) =>
                    {
                        m_ExitCallback();

                        Debug.Log("Called exit: " + filePath);
                    };
                }

                m_Process.Start();
            }
            catch (System.Exception e)
            {
                Debug.Log("An error occurred starting the external Process: " + e.Message + "\nProcess: " + filePath + "\nArguments: " + arguments);
                // Callers see the failure only through this status and the log.
                m_Status = ProcessStatus.Faild;
            }
        }
    }
}
