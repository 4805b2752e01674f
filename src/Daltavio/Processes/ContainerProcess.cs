using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Daltavio.Processes
{
    /// <summary>
    /// Runs its child processes, each as soon as the processes it depends on have succeeded.
    /// A child whose dependency did not succeed is not started; the container then fails.
    /// Its progress is the mean progress of its children.
    /// </summary>
    public class ContainerProcess : Process
    {
        private readonly List<Process> m_Processes = new List<Process>();
        private readonly Dictionary<Process, List<Process>> m_Dependencies = new Dictionary<Process, List<Process>>();

        public ContainerProcess(string name) : base(name) { }

        public void Add(Process process)
        {
            Add(process, (List<Process>)null);
        }

        public void Add(Process process, Process dependsOn)
        {
            Add(process, dependsOn == null ? null : new List<Process> { dependsOn });
        }

        public void Add(Process process, List<Process> dependsOn)
        {
            m_Processes.Add(process);
            // Null dependencies are dropped. Adding the same process again lists it twice but
            // keeps only the last dependency list.
            m_Dependencies[process] = dependsOn?.Where(dependency => dependency != null).ToList() ?? new List<Process>();
        }

        protected override IEnumerator ProcessFunc()
        {
            var pending = new List<Process>();

            while (true)
            {
                pending.Clear();
                pending.AddRange(m_Processes.Where(process => !process.IsFinished()));

                foreach (Process process in pending)
                {
                    // Start does nothing once a process has started, so checking every frame
                    // starts each child only once.
                    if (m_Dependencies[process].All(dependency => dependency.IsFinished() && dependency.Status == ProcessStatus.Success))
                        process.Start();
                }

                // An empty container reports full progress.
                ChangeProgress(m_Processes.Count == 0 ? 1f : m_Processes.Average(process => process.Progress));

                // Done when every child has finished or waits on one that did not succeed.
                if (m_Processes.All(process => process.IsFinished() || IsBlocked(process)))
                    break;

                // Readiness is checked once per frame.
                yield return null;
            }

            // When every child succeeded, the status is left at None so that Run sets Success.
            if (m_Processes.Any(process => process.Status != ProcessStatus.Success))
                m_Status = ProcessStatus.Faild;
        }

        private bool IsBlocked(Process process)
        {
            if (!m_Dependencies.TryGetValue(process, out List<Process> dependencies))
                return false;

            // A process is blocked when some dependency failed or is blocked itself. A dependency
            // that was never added here counts as not blocked.
            return dependencies.Any(dependency => dependency.IsFinished() ? dependency.Status != ProcessStatus.Success : IsBlocked(dependency));
        }
    }
}
