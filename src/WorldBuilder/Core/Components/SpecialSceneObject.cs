using UnityEngine;
using UnityEngine.Events;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// A scene object of the location view that is selectable without being a location object (e.g. the start point).
    /// The world editor starts and ends its selection; the scene sets what that does.
    /// </summary>
    public class SpecialSceneObject : MonoBehaviour
    {
        [SerializeField] private UnityEvent m_OnSelectionStarted = new UnityEvent();
        [SerializeField] private UnityEvent m_OnSelectionEnded = new UnityEvent();

        private bool m_IsSelected;
        public bool IsSelected => m_IsSelected;

        /// <summary>
        /// Calling it while already selected fires the started event again; the current state is
        /// never checked.
        /// </summary>
        public void StartSelection()
        {
            // The flag is set before the event fires, so listeners reading IsSelected already see
            // the new state.
            m_IsSelected = true;
            m_OnSelectionStarted.Invoke();
        }

        public void EndSelection()
        {
            m_IsSelected = false;
            m_OnSelectionEnded.Invoke();
        }
    }
}
