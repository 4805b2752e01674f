/*
 * Draws a rubber-band rectangle in the workspace while the left button is held, and passes its
 * corners to the visualizer's RectSelect on the press and on every move. A press starts the band,
 * moves resize it, and a release ends it; the move and release handlers act only while
 * m_MultiSelecting is set and the target holds the pointer, and a press during a band is
 * swallowed, so only one band runs at a time. Holding Control or Shift is forwarded to RectSelect
 * as its third argument. WorkspaceZoom reads IsMultiSelecting and ignores the wheel while a band
 * is active.
 */
using UnityEngine.UIElements;
using UnityEngine;
using System;
using WorldBuilder.Nodes;

namespace Worldbuilder.Nodes.Manipulators
{
    public class WorkspaceSelector : PointerManipulator
    {
        private const string MULTI_SELECT_RECT = "multi_select_rect";

        private VisualElement m_NodeSpace;
        public bool IsMultiSelecting { get { return m_MultiSelecting; } }
        private bool m_MultiSelecting = false;
        private Vector2 m_MultiStart;
        private Vector2 m_MultiEnd;
        private VisualElement m_MultiSelectVisual;
        private int m_PointerId;

        private NodeTreeVisualizer m_NodeTreeVisualizer;

        public WorkspaceSelector(VisualElement nodeSpace)
        {
            m_NodeSpace = nodeSpace;
            // Finds a NodeTreeVisualizer among the active scene objects, so one must exist when
            // this is constructed.
            m_NodeTreeVisualizer = UnityEngine.Object.FindObjectOfType<NodeTreeVisualizer>();
            // manipulator activators
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse } );
            // Together the three filters let a plain, Control or Shift left press start a band.
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Control } );
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Shift } );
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
            // A second press during a band is stopped entirely so that no other handler sees it.
            if (m_MultiSelecting)
            {
                e.StopImmediatePropagation();
                return;
            }

            if(!CanStartManipulation(e))
            {
                return;
            }
            PointerCaptureHelper.CapturePointer(target, m_PointerId);
            e.StopPropagation();

            InitializeMultiSelect(e);
        }

        protected void OnPointerMove(PointerMoveEvent e)
        {
            // Moves are handled only while the band runs and this target still holds the pointer.
            if (m_MultiSelecting && PointerCaptureHelper.HasPointerCapture(target, m_PointerId))
            {
                MultiSelect(e);
                e.StopPropagation();
            }
        }

        protected void OnPointerUp(PointerUpEvent e)
        {
            // CanStopManipulation checks the release against the activators, so releasing a
            // different button leaves the band running.
            if(!m_MultiSelecting || !PointerCaptureHelper.HasPointerCapture(target, m_PointerId) || !CanStopManipulation(e))
            {
                return;
            }
            EndMultiSelect(e);
            MouseCaptureController.ReleaseMouse(target);
            e.StopPropagation();
        }

        private void InitializeMultiSelect(PointerDownEvent e)
        {
            m_MultiSelecting = true;
            m_PointerId = e.pointerId;

            m_MultiSelectVisual = new VisualElement();
            m_MultiSelectVisual.AddToClassList(MULTI_SELECT_RECT);

            m_NodeTreeVisualizer.Workspace.Insert(0, m_MultiSelectVisual);

            // The visual lives in the Workspace but is positioned in NodeRoot's local coordinates,
            // starting as a 1 by 1 box at the press point.
            Vector2 position = m_NodeTreeVisualizer.NodeRoot.WorldToLocal(e.position);
            m_MultiSelectVisual.style.top = position.y;
            m_MultiSelectVisual.style.left= position.x;
            m_MultiSelectVisual.style.width = 1;
            m_MultiSelectVisual.style.height = 1;

            // The start is kept in world coordinates and converted to NodeRoot space again on
            // every move.
            m_MultiStart = e.position;
			// multi node select
			m_NodeTreeVisualizer.RectSelect(m_MultiStart, e.position, (e.ctrlKey || e.shiftKey));

			PointerCaptureHelper.CapturePointer(target, m_PointerId);
            e.StopPropagation();
        }

        /// <summary>
        /// Orders the two corners so l is top-left and r is bottom-right in NodeRoot space. For
        /// example, start (100, 50) and end (40, 80) give l (40, 50) and r (100, 80), a 60 by 30
        /// box. The corners are converted back to world space for RectSelect.
        /// </summary>
        private void MultiSelect(PointerMoveEvent e)
        {
            Vector2 start = m_NodeTreeVisualizer.NodeRoot.WorldToLocal(m_MultiStart) ;
            Vector3 end = m_NodeTreeVisualizer.NodeRoot.WorldToLocal(e.position);

            Vector2 l = start;
            Vector3 r = end;

            if (start.x > end.x)
            {
                l.x = end.x;
                r.x = start.x;
            }

            if (start.y > end.y)
            {
                l.y = end.y;
                r.y = start.y;
            }

            m_MultiSelectVisual.style.left = l.x;
            m_MultiSelectVisual.style.top = l.y;
            m_MultiSelectVisual.style.width = Math.Abs(l.x - r.x);
            m_MultiSelectVisual.style.height = Math.Abs(l.y - r.y);

			// multi node select
			m_NodeTreeVisualizer.RectSelect(m_NodeTreeVisualizer.NodeRoot.LocalToWorld(l), m_NodeTreeVisualizer.NodeRoot.LocalToWorld(r), (e.ctrlKey || e.shiftKey));
		}

        private void EndMultiSelect(PointerUpEvent e)
        {
            // Clears the flag first so the press and zoom handlers act normally again, then
            // removes the rectangle from the Workspace.
            m_MultiSelecting = false;
            m_NodeTreeVisualizer.Workspace.Remove(m_MultiSelectVisual);
            m_MultiSelectVisual = null;
            MouseCaptureController.ReleaseMouse(target);
            e.StopPropagation();
        }
    }
}
