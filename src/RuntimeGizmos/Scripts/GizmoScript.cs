using UnityEngine;

namespace RuntimeGizmos.Scripts
{
    /// <summary>The translate, rotate or scale gizmo of the world editor: it stands at the object it manipulates.</summary>
    public class GizmoScript : MonoBehaviour
    {
        public Transform GizmoTarget;

        /// <summary>
        /// LateUpdate runs after every Update, so the gizmo follows the target's final position
        /// this frame.
        /// </summary>
        private void LateUpdate()
        {
            if (GizmoTarget != null)
                transform.position = GizmoTarget.position;
        }
    }
}
