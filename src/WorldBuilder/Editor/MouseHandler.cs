using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

namespace WorldBuilder.Editor
{
    /// <summary>
    /// Follows the pointer over the HUD: whether it is over the location view and its workspace (the free area over the 3D
    /// view), raises onMouseDown/onMouseUp for presses on the workspace, and casts rays from the camera through the cursor.
    /// </summary>
    public class MouseHandler : MonoBehaviour, IMouseHandler
    {
        private const string LOCATION_VIEW_NAME = "LocationView"; // the location view's own view, not the Logic page beside it in its content area
        private const string WORKSPACE_NAME = "LocationViewWorkSpace";
        private const float DEFAULT_PLACING_DISTANCE = 5f;

        [SerializeField] private Camera m_Camera;
        [SerializeField] private UIDocument m_HUDDocument;

        public UnityEvent onMouseDown = new UnityEvent();
        public UnityEvent onMouseUp = new UnityEvent();

        private VisualElement m_ElementUnderCursor = null;

        public bool IsInLocationView => IsUnderCursor(LOCATION_VIEW_NAME);

        public bool IsInLocationViewWorkSpace => m_ElementUnderCursor != null && m_ElementUnderCursor.name == WORKSPACE_NAME; // not on a window over it

        private void Start()
        {
            VisualElement root = m_HUDDocument.rootVisualElement;
            // TrickleDown lets the root record the target before any child can stop the event; the
            // target is the deepest element picked under the pointer.
            root.RegisterCallback<PointerMoveEvent>(evt => m_ElementUnderCursor = evt.target as VisualElement, TrickleDown.TrickleDown);
            root.RegisterCallback<PointerEnterEvent>(evt => m_ElementUnderCursor = evt.target as VisualElement, TrickleDown.TrickleDown);
            root.RegisterCallback<PointerDownEvent>(evt =>
            {
                m_ElementUnderCursor = evt.target as VisualElement;
                if (IsInLocationViewWorkSpace)
                    onMouseDown.Invoke();
            }, TrickleDown.TrickleDown);
            // Raised on every release over the HUD, not only over the workspace, so a press that
            // began on the workspace still gets its release.
            root.RegisterCallback<PointerUpEvent>(evt => onMouseUp.Invoke(), TrickleDown.TrickleDown);
        }

        /// <summary>Everything on the given layers under the cursor.</summary>
        public RaycastHit[] TestHit(LayerMask layerMask)
        {
            // Hits come back in no set order, so callers that need the nearest hit must sort them.
            return Physics.RaycastAll(m_Camera.ScreenPointToRay(Input.mousePosition), float.PositiveInfinity, layerMask);
        }

        /// <summary>The nearest point hit under the cursor, else where the ray meets the ground, else a point in front of the camera.</summary>
        public Vector3 GetPositionUnderCursor()
        {
            Ray ray = m_Camera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hit))
                return hit.point;
            // Only a downward ray reaches the ground plane y = 0; e.g. origin y 10 and direction y
            // -0.5 give distance 20, which lands at y 0.
            if (ray.direction.y < 0f)
                return ray.origin + ray.direction * (ray.origin.y / -ray.direction.y);
            return ray.origin + ray.direction * DEFAULT_PLACING_DISTANCE;
        }

        /// <summary>
        /// Walks up the parents, so any element inside the named one also counts as under the
        /// cursor.
        /// </summary>
        private bool IsUnderCursor(string elementName)
        {
            for (VisualElement element = m_ElementUnderCursor; element != null; element = element.parent)
            {
                if (element.name == elementName)
                    return true;
            }
            return false;
        }
    }
}
