using System;
using System.Collections.Generic;
using UnityEngine;

namespace Daltavio.Processes
{
    /// <summary>
    /// Runs the started processes as its coroutines and tells the UI (developer dashboard) about them.
    /// The scene's ProcessManager is used; without one, it is created on first use.
    /// </summary>
    public class ProcessManager : MonoBehaviour
    {
        public event Action<Process> OnProcessAdded;
        public event Action OnUpdateProgressUI;
        public event Action<Process> OnProcessFinished;

        private static ProcessManager s_Instance;

        private readonly List<Process> m_RunningProcesses = new List<Process>();

        public static ProcessManager Instance
        {
            get
            {
                // Unity's bool check also replaces an instance that has been destroyed.
                if (!s_Instance)
                {
                    // FindObjectOfType finds only active objects.
                    s_Instance = FindObjectOfType<ProcessManager>();

                    if (!s_Instance)
                        s_Instance = new GameObject(nameof(ProcessManager)).AddComponent<ProcessManager>();
                }

                return s_Instance;
            }
        }

        /// <summary>Whether a started process has not finished yet.</summary>
        public static bool IsAnyProcessRunning => s_Instance && s_Instance.m_RunningProcesses.Count > 0;

        internal void Run(Process process)
        {
            m_RunningProcesses.Add(process);
            OnProcessAdded?.Invoke(process);
            // The coroutine runs up to its first yield immediately, so a process that never yields
            // is finished before Run returns. Destroying this object stops every running process.
            StartCoroutine(process.Run());
        }

        internal void Finish(Process process)
        {
            m_RunningProcesses.Remove(process);
            OnProcessFinished?.Invoke(process);
        }

        private void Update()
        {
            // The UI is refreshed every frame, but only while something is running.
            if (m_RunningProcesses.Count > 0)
                OnUpdateProgressUI?.Invoke();
        }
    }
}
