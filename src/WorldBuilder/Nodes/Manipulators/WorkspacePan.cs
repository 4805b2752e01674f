/*
 * Pans the node workspace while the right mouse button is dragged, and treats a right-click
 * without a real drag as a request for the node search dialog. On press it captures the pointer,
 * zeroes the accumulated movement and shows the grabbing cursor. Each move shifts Nodespace by the
 * event's delta, moves the workspace background with it and calls DeltaMoveSelection with a zero
 * offset. On release it restores the default cursor and may open the search dialog at the release
 * point.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes;
using WorldBuilder;
using WorldBuilder.Nodes;

namespace Worldbuilder.Nodes.Manipulators
{
    public class WorkspacePan : PointerManipulator
    {
        private int m_PointerId;
        private bool m_PaningWorkspace;
        private NodeTreeVisualizer m_NodeTreeVisualizer;
        /// <summary>
        /// Net sum of all move deltas since the press, used on release to tell a click from a pan.
        /// </summary>
        private Vector3 m_DeltaMove;

        public WorkspacePan(NodeTreeVisualizer visualizer)
        {
            m_NodeTreeVisualizer = visualizer;
            m_PointerId = -1;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.RightMouse });
            m_PaningWorkspace = false;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(OnPointerDown);
            target.RegisterCallback<PointerMoveEvent>(OnPointerMove);
            target.RegisterCallback<PointerUpEvent>(OnPointerUp);
        }


        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
            target.UnregisterCallback<PointerMoveEvent>(OnPointerMove);
            target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
        }

        protected void OnPointerDown(PointerDownEvent e)
        {
            if(m_PaningWorkspace)
            {
                e.StopImmediatePropagation();
                return;
            }

            if (!CanStartManipulation(e))
            {
                return;
            }

            m_DeltaMove = Vector3.zero;

            m_PointerId = e.pointerId;
            m_PaningWorkspace = true;


            target.CapturePointer(m_PointerId);
            e.StopPropagation();


            m_NodeTreeVisualizer.NodeTree.ReferenceProvider.CursorController.SetCursor(ICursorController.Modes.Grabbing);
        }

        protected void OnPointerMove(PointerMoveEvent e)
        {
            if (!m_PaningWorkspace || !target.HasPointerCapture(m_PointerId))
            {
                return;
            }

            Move(e.deltaPosition);
            m_NodeTreeVisualizer.DeltaMoveSelection(Vector2.zero);
            e.StopPropagation();
        }

        protected void OnPointerUp(PointerUpEvent e)
        {
            if (!m_PaningWorkspace || !target.HasPointerCapture(m_PointerId) || !CanStopManipulation(e))
            {
                return;
            }

            m_PaningWorkspace = false;

            MouseCaptureController.ReleaseMouse(target);
            e.StopPropagation();

            m_NodeTreeVisualizer.NodeTree.ReferenceProvider.CursorController.SetCursor(ICursorController.Modes.Default);

            // check if this was just an rmb click (i.e not a drag)
            if (m_DeltaMove.magnitude <= 3f)
            {
                // The test uses the net sum, not the path length: moves of (+10,0) then (-9,0) sum
                // to (1,0), a magnitude of 1, so dragging out and back still opens a Flow search
                // dialog at the release position.
                m_NodeTreeVisualizer.SpawnSearchDialog(NodeFactory.VarType.Flow, null, null, e.position);
            }
        }

        void Move(Vector3 deltaPosition)
        {
            m_DeltaMove += deltaPosition;

            // The new position is the current layout position plus this event's delta: a layout.x
            // of 100 and a delta.x of 5 set left to 105.
            m_NodeTreeVisualizer.Nodespace.style.left = m_NodeTreeVisualizer.Nodespace.layout.x + deltaPosition.x;
            m_NodeTreeVisualizer.Nodespace.style.top = m_NodeTreeVisualizer.Nodespace.layout.y + deltaPosition.y;

            VisualElement workspace = m_NodeTreeVisualizer.Workspace;

            // The C# remainder keeps the offset between -256 and 256 and keeps its sign: a left of
            // 300 gives 44, and a left of -300 gives -44.
            workspace.style.backgroundPositionX = new BackgroundPosition(BackgroundPositionKeyword.Left, m_NodeTreeVisualizer.Nodespace.style.left.value.value % 256);
            workspace.style.backgroundPositionY = new BackgroundPosition(BackgroundPositionKeyword.Top, m_NodeTreeVisualizer.Nodespace.style.top.value.value % 256);
        }
    }
}
