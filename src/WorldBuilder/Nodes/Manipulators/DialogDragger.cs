/*
 * Lets a dialog be moved by dragging a child element such as its title bar. On a left-button press
 * the pointer is captured and its offset from the parent's top-left corner is stored; every
 * captured move then places the parent so that the same offset stays under the pointer, and
 * release ends the drag.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Worldbuilder.Nodes.Manipulators
{
    public class DialogDragger : PointerManipulator
    {
        private int m_PointerId;
        private bool m_DraggingTitle;
        private Vector2 m_PointerOffset;

        public DialogDragger()
        {
            m_PointerId = -1;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            m_DraggingTitle = false;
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
            // While dragging, further presses are stopped before other handlers see them.
            if (m_DraggingTitle)
            {
                e.StopImmediatePropagation();
                return;
            }

            if (!CanStartManipulation(e))
                return;

            InitializeDragTitle(e);
        }

        protected void OnPointerMove(PointerMoveEvent e)
        {
            if (m_DraggingTitle && target.HasPointerCapture(m_PointerId))
                DragTitle(e);
        }

        protected void OnPointerUp(PointerUpEvent e)
        {
            if (m_DraggingTitle && target.HasPointerCapture(m_PointerId) && CanStopManipulation(e))
                EndDragTitle(e);
        }

        private void InitializeDragTitle(PointerDownEvent e)
        {
            m_PointerId = e.pointerId;
            m_DraggingTitle = true;

            target.CapturePointer(m_PointerId);

            // Example: a press at (300,120) with the dialog at (250,100) stores offset (50,20); a
            // move to (400,200) then sets left 350 and top 180.
            m_PointerOffset = new Vector2(e.position.x - target.parent.layout.x, e.position.y - target.parent.layout.y);

            e.StopPropagation();
        }

        private void DragTitle(PointerMoveEvent e)
        {
            // Positions are computed absolutely from the stored offset rather than summed per
            // event, so skipped move events cause no drift.
            target.parent.style.left = (e.position.x - m_PointerOffset.x);
            target.parent.style.top = (e.position.y - m_PointerOffset.y);

            e.StopPropagation();
        }

        private void EndDragTitle(PointerUpEvent e)
        {
            m_DraggingTitle = false;

            MouseCaptureController.ReleaseMouse(target);

            e.StopPropagation();
        }
    }
}
