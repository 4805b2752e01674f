/*
 * Resizes a comment box from a handle that is its direct child. A left-button press records the
 * pointer in the parent's coordinates and the parent's current size, each captured move sets width
 * and height to that start size plus the pointer's travel, clamped below at Comment.MIN_SIZE, and
 * writes the size to the Comment, and release frees the pointer.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Nodes;

namespace Worldbuilder.Nodes.Manipulators
{
    public class CommentResizeManipulator : PointerManipulator
    {
        private Vector2 m_Start;
        protected bool m_Active;
        private int m_PointerId;
        private Vector2 m_StartSize;
        private Comment m_Comment;
        private NodeTreeVisualizer m_NodeTreeVisualizer;

        public CommentResizeManipulator(Comment comment, NodeTreeVisualizer visualizer)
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
            if (m_Active)
            {
                // A press during an active resize is stopped before any other handler sees it.
                e.StopImmediatePropagation();
                return;
            }

            if (CanStartManipulation(e))
            {
                // Parent coordinates are used because the handle itself moves as the box grows,
                // while the parent's origin does not change with its size.
                m_Start = target.parent.WorldToLocal(e.position);
                m_StartSize = target.parent.layout.size;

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

            // Example: start size (200,100) and pointer travel (-250,30) give (max(-50,
            // MIN_SIZE.x), 130), so shrinking stops at the minimum instead of going negative.
            var pointerDelta = target.parent.WorldToLocal(e.position) - m_Start;
            var newSize = new Vector2(
                Mathf.Max(m_StartSize.x + pointerDelta.x, Comment.MIN_SIZE.x),
                Mathf.Max(m_StartSize.y + pointerDelta.y, Comment.MIN_SIZE.y));

            m_Comment.Size = newSize;

            target.parent.style.width = newSize.x;
            target.parent.style.height = newSize.y;

            e.StopPropagation();
        }

        protected void OnPointerUp(PointerUpEvent e)
        {
            if (!m_Active || !target.HasPointerCapture(m_PointerId) || !CanStopManipulation(e))
            {
                return;
            }

            m_Active = false;
            target.ReleasePointer(m_PointerId);
            // Resetting to -1 marks that no pointer is held.
            m_PointerId = -1;
            e.StopPropagation();
        }
    }
}
