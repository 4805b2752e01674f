/*
 * Finishes once the given number of seconds of Time.time has passed, reporting the elapsed
 * fraction as progress each frame.
 */
using System.Collections;
using UnityEngine;

namespace Daltavio.Processes
{
    /// <summary>Waits the given number of seconds.</summary>
    public class WaitProcess : Process
    {
        private readonly float m_Seconds;

        public WaitProcess(string name, float seconds) : base(name)
        {
            m_Seconds = seconds;
        }

        protected override IEnumerator ProcessFunc()
        {
            float start = Time.time;

            // With zero or negative seconds the loop never runs, so the process finishes at once
            // and the division below never sees zero.
            while (Time.time - start < m_Seconds)
            {
                ChangeProgress((Time.time - start) / m_Seconds);
                yield return null;
            }
        }
    }
}
