/*
 * Zooms the node space with the mouse wheel around the cursor and scales the workspace background
 * along with it. ZoomFactor is the single control: setting it scales the node space, resizes the
 * background and asks the visualizer to redraw. The wheel is ignored while the visualizer's
 * WorkspaceSelector reports multi-selecting or its Commentator reports commenting.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Nodes;

namespace Worldbuilder.Nodes.Manipulators
{
    public class WorkspaceZoom : PointerManipulator
    {
        public float ZoomFactor
        {
            get { return m_NodeSpace.transform.scale.x; }
            set
            {
                m_NodeSpace.transform.scale = new Vector3(1, 1, 0) * value;
                // The background size in percent is 50 times the value, so zoom 1 gives 50%,
                // matching the constructor, and zoom 2 gives 100%.
                m_NodeSpace.parent.style.backgroundSize = new BackgroundSize(Length.Percent(100 * value * SCALE), Length.Percent(100 * value * SCALE));
                m_NodeTreeVisualizer.ForceRedraw();
            }
        }

        private const float m_ZoomSpeed = 1.5f;

        private VisualElement m_NodeSpace;
        private NodeTreeVisualizer m_NodeTreeVisualizer;

        private const float SCALE = 0.5f;

        public WorkspaceZoom(VisualElement nodeSpace)
        {
            m_NodeSpace = nodeSpace;
            m_NodeTreeVisualizer = UnityEngine.Object.FindObjectOfType<NodeTreeVisualizer>();
            m_NodeSpace.parent.style.backgroundSize = new BackgroundSize(Length.Percent(50), Length.Percent(50));
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<WheelEvent>(OnMouseWheel);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<WheelEvent>(OnMouseWheel);
        }

        private void OnMouseWheel(WheelEvent e)
        {
            if (m_NodeTreeVisualizer.WorkspaceSelector.IsMultiSelecting || m_NodeTreeVisualizer.Commentator.IsCommenting)
            {
                return;
            }

            Vector2 mouse = e.mousePosition;
            Vector2 mouseBeforeZoom = m_NodeSpace.WorldToLocal(mouse);

            // A positive y delta zooms out by dividing by 1.5, and any other delta zooms in. With
            // clamping to 0.4 through 5, two steps out from 1 give 0.667 and then 0.444, and a
            // third step stops at 0.4.
            if (e.delta.y > 0)
            {
                ZoomFactor = Mathf.Clamp(ZoomFactor / m_ZoomSpeed, 0.4f, 5.0f);
            }
            else
            {
                ZoomFactor = Mathf.Clamp(ZoomFactor * m_ZoomSpeed, 0.4f, 5.0f);
            }
            // Comparing the cursor's local position before and after scaling shows how far the
            // content slid; adding that to Nodespace's layout position keeps the point under the
            // cursor in place.
            Vector2 offset = m_NodeSpace.WorldToLocal(mouse) - mouseBeforeZoom;
            m_NodeTreeVisualizer.Nodespace.style.left = m_NodeTreeVisualizer.Nodespace.layout.x + offset.x;
            m_NodeTreeVisualizer.Nodespace.style.top = m_NodeTreeVisualizer.Nodespace.layout.y + offset.y;

            var workspace = m_NodeTreeVisualizer.Workspace;
            // The background offsets follow the node space position, wrapped with % 256 so each
            // stays between -256 and 256.
            workspace.style.backgroundPositionX = new BackgroundPosition(BackgroundPositionKeyword.Left, m_NodeTreeVisualizer.Nodespace.style.left.value.value % 256);
            workspace.style.backgroundPositionY = new BackgroundPosition(BackgroundPositionKeyword.Top, m_NodeTreeVisualizer.Nodespace.style.top.value.value % 256);
        }
    }
}
