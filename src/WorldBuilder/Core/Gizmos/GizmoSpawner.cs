using UnityEngine;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Core.Gizmos
{
    /// <summary>Gives objects without a visible model (e.g. audio objects) a gizmo in the location view.</summary>
    public class GizmoSpawner : MonoBehaviour
    {
        public static GizmoSpawner Instance { get; private set; }

        [SerializeField] private GameObject m_GizmoPrefab;

        private void Awake()
        {
            // The last GizmoSpawner to wake becomes Instance.
            Instance = this;
        }

        public void SpawnGizmo(DataComponentBase component)
        {
            if (m_GizmoPrefab == null || component == null)
                return;

            // The gizmo is a child of the component's object, so it moves and is destroyed with
            // it; renaming drops the "(Clone)" suffix Instantiate adds.
            GameObject gizmo = Instantiate(m_GizmoPrefab, component.transform);
            gizmo.name = m_GizmoPrefab.name;
        }
    }
}
