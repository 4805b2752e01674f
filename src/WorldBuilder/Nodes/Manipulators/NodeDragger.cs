/*
 * Moves the selected nodes when the user drags with the left button, with or without Ctrl. On
 * press it records the start point, selects the clicked node if it is not selected yet, captures
 * the pointer unless this is a double-click, and shows the grabbing cursor. On each move it passes
 * the offset from the press point to DeltaMoveSelection. On release, a press with almost no
 * movement that did not already select anything becomes a ClickSelect. The drag then ends, and the
 * manipulator releases the pointer, forces a redraw and restores the default cursor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using System.Runtime.CompilerServices;
using WorldBuilder;
using WorldBuilder.Nodes;

namespace Worldbuilder.Nodes.Manipulators
{
    public class NodeDragger : PointerManipulator
    {
        private int m_PointerId;
        /// <summary>
        /// Latest local pointer position, compared with m_TitleDragStart on release to tell a click
        /// from a drag.
        /// </summary>
        private Vector3 m_LastPos = Vector3.zero;

        private bool m_DraggingTitle;
        private Vector3 m_TitleDragStart;
        private NodeBase m_LastSelectedNode;

        private NodeTreeVisualizer m_NodeTreeVisualizer;

        /// <summary>
        /// Set when the press itself changed the selection, so the release does not select a second
        /// time.
        /// </summary>
        private bool m_SelectedOnDown;

        public NodeDragger(NodeTreeVisualizer visualizer)
        {
            m_NodeTreeVisualizer = visualizer;
            m_PointerId = -1;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            // A second filter so Ctrl+left also starts a drag; the Ctrl state is passed on to
            // ClickSelect.
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Control });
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
            if (m_DraggingTitle)
            {
                e.StopImmediatePropagation();
                return;
            }

            if (!CanStartManipulation(e))
            {
                return;
            }

            InitializeDragTitle(e);
        }

        protected void OnPointerMove(PointerMoveEvent e)
        {
            if (!m_DraggingTitle || !target.HasPointerCapture(m_PointerId))
            {
                return;
            }

            DragTitle(e);
        }

        protected void OnPointerUp(PointerUpEvent e)
        {
            if (!m_DraggingTitle || !target.HasPointerCapture(m_PointerId) || !CanStopManipulation(e))
            {
                return;
            }

            EndDragTitle(e);
        }

        void InitializeDragTitle(PointerDownEvent evt)
        {
            m_LastPos = evt.localPosition;
            m_TitleDragStart = evt.localPosition;
            m_PointerId = evt.pointerId;
            m_DraggingTitle = true;

            Vector2 pos = evt.position;
            List<NodeBase> clickedNodes = m_NodeTreeVisualizer.FindAllNodesOverPoint(pos);
            // Only the topmost hit node is checked, and only when it is unselected; pressing on an
            // already selected node keeps the current selection so all of it can be dragged
            // together.
            if (clickedNodes.Count > 0 && !(clickedNodes[0].IsSelected))
            {
                m_LastSelectedNode = m_NodeTreeVisualizer.ClickSelect(pos, evt.ctrlKey, true);
                m_SelectedOnDown = true;
            }

            // On a double-click the drag ends at once without capture, so the move and up handlers
            // ignore the following events.
            if (evt.clickCount > 1)
            {
                m_DraggingTitle = false;
                MouseCaptureController.ReleaseMouse(target);
            }
            else
            {
                target.CapturePointer(m_PointerId);
            }

            evt.StopPropagation();
            m_NodeTreeVisualizer.NodeTree.ReferenceProvider.CursorController.SetCursor(ICursorController.Modes.Grabbing);
        }

        void DragTitle(PointerMoveEvent evt)
        {
            m_LastPos = evt.localPosition;
            // The offset is measured from the press, not from the previous move: a start of
            // (10,20) and a current position of (15,18) gives (5,-2).
            Vector2 deltaMove = new Vector2(evt.localPosition.x - m_TitleDragStart.x,
                                            evt.localPosition.y - m_TitleDragStart.y);

            m_NodeTreeVisualizer.DeltaMoveSelection(deltaMove);

            evt.StopPropagation();
        }

        void EndDragTitle(PointerUpEvent evt)
        {
            // A click is a release within 0.1 units of the press when the press did not select:
            // for example, pressing an already selected node and releasing in place calls
            // ClickSelect here, with the Ctrl state.
            if ((m_LastPos - m_TitleDragStart).magnitude < .1f && !m_SelectedOnDown)
            {
                Vector2 pos = evt.position;
                m_LastSelectedNode = m_NodeTreeVisualizer.ClickSelect(pos, evt.ctrlKey, true);
            }

            // Reset so the next press starts with no pending selection.
            m_SelectedOnDown = false;

            m_DraggingTitle = false;
            MouseCaptureController.ReleaseMouse(target);
            evt.StopPropagation();

            // Force a redraw even after pointer is released, to account for bug
            m_NodeTreeVisualizer.ForceRedraw();

            m_NodeTreeVisualizer.NodeTree.ReferenceProvider.CursorController.SetCursor(ICursorController.Modes.Default);
        }
    }
}
