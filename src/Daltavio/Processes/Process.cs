using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Daltavio.Processes
{
    /// <summary>
    /// A piece of work that runs as a coroutine (on the ProcessManager) and reports its progress and status.
    /// A process yielded inside another process's ProcessFunc is started and awaited.
    /// </summary>
    public class Process : CustomYieldInstruction
    {
        /// <summary>The outcome of a process; the files spell each outcome in several ways, the names of one outcome share its value.</summary>
        public enum ProcessStatus
        {
            /// <summary>
            /// None means not finished yet; Run replaces it with Success if nothing else set a
            /// status.
            /// </summary>
            None = 0,

            Success = 1,
            Successful = Success,
            Succeeded = Success,
            Succeded = Success,
            SUCCEEDED = Success,
            success = Success,
            Completed = Success,
            completed = Success,
            Finished = Success,
            FinishedSuccess = Success,
            Passed = Success,

            /// <summary>
            /// Faild and Error share one value, so comparing against either gives the same result.
            /// </summary>
            Faild = 2,
            Error = Faild,

            Canceled = 3
        }

        public event Action<ProcessStatus> onFinished;

        protected ProcessStatus m_Status = ProcessStatus.None;

        private readonly string m_Name;
        private readonly Sprite m_Icon;
        private float m_Progress;
        private bool m_Started;
        private bool m_Finished;

        public string Name => m_Name;
        public Sprite Icon => m_Icon;
        public float Progress => m_Progress;
        public ProcessStatus Status => m_Status;

        /// <summary>Waiting on a process starts it (if nobody has) and lasts until it is finished.</summary>
        public override bool keepWaiting
        {
            get
            {
                Start();
                // Reading this starts the process, so yielding an unstarted process runs it.
                return !m_Finished;
            }
        }

        public Process() : this(null) { }

        public Process(string name) : this(name, null) { }

        public Process(string name, Sprite icon)
        {
            m_Name = name;
            m_Icon = icon;
        }

        public void Start()
        {
            // Start runs a process only once, even when it is both awaited and started.
            if (m_Started)
                return;

            m_Started = true;
            // This may create the ProcessManager GameObject.
            ProcessManager.Instance.Run(this);
        }

        public bool IsFinished()
        {
            return m_Finished;
        }

        protected virtual IEnumerator ProcessFunc()
        {
            yield break;
        }

        protected void ChangeProgress(float progress)
        {
            // Values are clamped to 0..1; for example, 1.3 becomes 1.
            m_Progress = Mathf.Clamp01(progress);
        }

        /// <summary>Starts the process, waits for it and logs the error message if it did not succeed.</summary>
        protected IEnumerator ProcessWrapper(Process process, string errorMessage)
        {
            // Run passes a yielded process on to Unity, which polls keepWaiting until the process
            // finishes.
            yield return process;

            if (process.Status != ProcessStatus.Success)
                Debug.LogError(errorMessage);
        }

        /// <summary>Runs ProcessFunc with its nested enumerators; an exception fails the process. Then it finishes the process.</summary>
        internal IEnumerator Run()
        {
            // Nested enumerators run inside this one coroutine, so their exceptions are also
            // caught here.
            var stack = new Stack<IEnumerator>();
            stack.Push(ProcessFunc());

            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool moved;

                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    m_Status = ProcessStatus.Faild;
                    // Enumerators still on the stack are abandoned.
                    break;
                }

                if (!moved)
                    stack.Pop();
                else if (top.Current is IEnumerator nested)
                    stack.Push(nested);
                else
                    yield return top.Current;
            }

            // A status set by the subclass, such as Faild, is kept.
            if (m_Status == ProcessStatus.None)
                m_Status = ProcessStatus.Success;

            // Progress is forced to 1 whatever the outcome.
            m_Progress = 1f;
            // Finished is set before the manager and listeners are told, so they see IsFinished as
            // true.
            m_Finished = true;

            ProcessManager.Instance.Finish(this);
            onFinished?.Invoke(m_Status);
        }
    }
}
