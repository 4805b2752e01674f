/*
 * Moves a comment box by dragging a handle that is its direct child with the left mouse button. A
 * press records where in the handle it landed and captures the pointer, each captured move shifts
 * the parent element by the pointer's offset from that point and copies the result into the
 * Comment's Position, and release ends the drag; selected nodes are not moved.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Nodes;

namespace Worldbuilder.Nodes.Manipulators
{
    public class CommentDragManipulator : PointerManipulator
    {
        private Vector3 m_Start;
        protected bool m_Active;
        private int m_PointerId;
        private Vector2 m_StartSize;
        private Comment m_Comment;
        private NodeTreeVisualizer m_NodeTreeVisualizer;

        public CommentDragManipulator(Comment comment, NodeTreeVisualizer visualizer)
        {
            m_NodeTreeVisualizer = visualizer;
            m_Comment = comment;
            m_PointerId = -1;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            m_Active = false;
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
            // Presses arriving while a drag is active are stopped so they start nothing else.
            if (m_Active)
            {
                e.StopImmediatePropagation();
                return;
            }

            if (CanStartManipulation(e))
            {
                m_Start = e.localPosition;

                m_PointerId = e.pointerId;
                m_Active = true;
                target.CapturePointer(m_PointerId);
                e.StopPropagation();
            }
        }

        protected void OnPointerMove(PointerMoveEvent e)
        {
            if (!m_Active || !target.HasPointerCapture(m_PointerId))
            {
                return;
            }

            // Because the handle travels with its parent, the pointer's local position differs
            // from m_Start only by the motion not yet applied; with m_Start (8,8) and a move
            // reported at (11,6) the parent moves by (3,-2).
            var delta = (Vector2)(e.localPosition - m_Start);
            var newPos = new Vector2(target.parent.layout.x + delta.x, target.parent.layout.y + delta.y);

            target.parent.style.left = newPos.x;
            target.parent.style.top = newPos.y;

            // Position is updated alongside the style so the saved comment matches what is drawn.
            m_Comment.Position = newPos;

            e.StopPropagation();
        }

        protected void OnPointerUp(PointerUpEvent e)
        {
            if (!m_Active || !target.HasPointerCapture(m_PointerId) || !CanStopManipulation(e))
            {
                return;
            }

            m_Active = false;
            MouseCaptureController.ReleaseMouse(target);
            e.StopPropagation();
        }
    }
}
