using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace WorldBuilder.Core.Utils
{
	/// <summary>A class that manages external processes.</summary>
	public class ExternalProcessManager : MonoBehaviour
	{
		/// <summary>
		/// Keyed by a name the caller chooses. Adding under an existing key replaces the entry
		/// without ending the old process.
		/// </summary>
		private Dictionary<string, Process> m_ExternalProcesses = new Dictionary<string, Process>();


		/// <summary>Ends all active external processes.</summary>
		public void EndAllExternalProcesses()
		{
			foreach (KeyValuePair<string, Process> entry in m_ExternalProcesses)
			{
				// Refresh drops cached process information before HasExited is read.
				entry.Value.Refresh();
				if (!entry.Value.HasExited)
				{
					entry.Value.Kill();
				}
			}
			m_ExternalProcesses.Clear();
		}

		/// <summary>Ends a by its key assigned external process</summary>
		/// <param name="key">The external process's key.</param>
		public void EndExternalProcess(string key)
		{
			if (m_ExternalProcesses.TryGetValue(key, out Process process))
			{
				process.Refresh();
				if (process.HasExited)
                {
					return;
				}
				process.Kill();
				// Waits until the kill completes before the handle is released.
				process.WaitForExit();
				process.Dispose();

			}
			else
			{
				UnityEngine.Debug.LogError("External process with key: " + key + " not found!");
			}

			// Also reached for a missing key, where Remove does nothing.
			m_ExternalProcesses.Remove(key);
		}


		/// <summary>
		/// Adds an external process to the manager.
		/// </summary>
		/// <param name="key">The external process's key that will be assigned.</param>
		/// <param name="externalProcess">The external process.</param>
		public void AddExternalProcess(string key, Process externalProcess)
		{
			if (externalProcess == null)
			{
				return;
			}

			try
			{
				m_ExternalProcesses[key] = externalProcess;

				// Id and ProcessName throw if the process has already exited, but the entry is
				// stored before that.
				UnityEngine.Debug.Log("key: " + key + " id: " + externalProcess.Id + " name: " + externalProcess.ProcessName);
			}
			catch
			{
				//Gets thrown if the process has just exited.
			}
		}

		/// <summary>Event that that will kill all processes when WorldBuilder gets closed.</summary>
		private void OnApplicationQuit()
		{
			// Ends the processes on quit so none of them outlives the application.
			EndAllExternalProcesses();
		}
	}
}
