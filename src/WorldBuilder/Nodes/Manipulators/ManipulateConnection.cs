/*
 * Lets the user drag a connection line out of a node connector with the left mouse button. On
 * press it looks for an output under the pointer and, if none is found, an input, then records
 * which side the drag came from and that connector's guid on the shared NodeTreeVisualizer. It
 * also sets the spline's color and its starting point at the connector's center in workspace-local
 * coordinates. Pointer moves update the spline's end point and request a repaint. Release clears
 * the drawing flag and hands the release position to the visualizer's OnDragConnection.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;
using System.Dynamic;
using Worldbuilder.Nodes;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;

namespace Worldbuilder.Nodes.Manipulators
{
    public class ManipulateConnection : PointerManipulator
    {
        private int m_PointerId;
        private Vector3 m_Start;
        private Vector3 m_End;
        /// <summary>
        /// True from an accepted press until the matching release, and presses arriving in between
        /// are swallowed.
        /// </summary>
        private bool m_Active;
        bool IsOutputDrag;
        WorkspaceZoom m_Zoomer;
        NodeTreeVisualizer m_NodeTreeVisualizer;

        public ManipulateConnection(NodeTreeVisualizer visualizer, WorkspaceZoom zoomer)
        {
            m_NodeTreeVisualizer = visualizer;
            m_PointerId = -1;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            m_Active = false;
            this.m_Zoomer = zoomer;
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
            // A further press during a drag is stopped immediately, so no other handler on this
            // element or its ancestors reacts to it.
            if (m_Active)
            {
                e.StopImmediatePropagation();
                return;
            }

            if (!CanStartManipulation(e))
            {
                return;
            }

            // Both endpoints start at the press point so the spline begins with zero length; the
            // start point is then moved to the connector's center below.
            m_NodeTreeVisualizer.SplineDraw_From = m_NodeTreeVisualizer.Workspace.WorldToLocal(e.position);
            m_NodeTreeVisualizer.SplineDraw_To = m_NodeTreeVisualizer.SplineDraw_From;

            m_PointerId = e.pointerId;
            m_Active = true;

            // Outputs are checked first, and the input lookup runs only when no output is under
            // the pointer.
            OutputBase outputCandidate = m_NodeTreeVisualizer.NodeTree.FindOutput(e.position);
            Color outCol;
            if (outputCandidate != null)
            {
                m_NodeTreeVisualizer.DragIsFromOutput = true;
                m_NodeTreeVisualizer.DragSourceGuid = outputCandidate.OutputGuid;
                outCol = NodeTree.VarTypeColor(outputCandidate.Type);

                // Using the connector symbol's worldBound center makes the line start at the
                // connector itself, wherever inside it the press landed.
                m_NodeTreeVisualizer.SplineDraw_From = m_NodeTreeVisualizer.Workspace.WorldToLocal(outputCandidate.ConnectorSymbol.worldBound.center);
            } else
            {
                InputBase inputCandidate = m_NodeTreeVisualizer.NodeTree.FindInput(e.position);

                m_NodeTreeVisualizer.DragIsFromOutput = false;
                m_NodeTreeVisualizer.DragSourceGuid = inputCandidate.InputGuid;

                outCol = NodeTree.VarTypeColor(inputCandidate.Type);

                m_NodeTreeVisualizer.SplineDraw_From = m_NodeTreeVisualizer.Workspace.WorldToLocal(inputCandidate.ConnectorSymbol.worldBound.center);
            }

            // Capture routes later move and up events to target even when the pointer leaves it,
            // and the HasPointerCapture checks in the other handlers depend on it.
            target.CapturePointer(m_PointerId);
            e.StopPropagation();

            m_NodeTreeVisualizer.SplineIsActivelyDrawn = true;
            m_NodeTreeVisualizer.SplineColor = outCol;
            m_NodeTreeVisualizer.Workspace.MarkDirtyRepaint();
        }

        protected void OnPointerMove(PointerMoveEvent e)
        {
            if (!m_Active || !target.HasPointerCapture(m_PointerId))
            {
                return;
            }

            // Converted into workspace-local space, the same space as SplineDraw_From, so both
            // ends of the spline share one coordinate system.
            m_NodeTreeVisualizer.SplineDraw_To = m_NodeTreeVisualizer.Workspace.WorldToLocal(e.position);
            m_NodeTreeVisualizer.Workspace.MarkDirtyRepaint();
            e.StopPropagation();
        }

        protected void OnPointerUp(PointerUpEvent e)
        {
            if (!m_Active || !target.HasPointerCapture(m_PointerId) || !CanStopManipulation(e))
            {
                return;
            }

            // The drag state is cleared and capture released before OnDragConnection runs, and
            // that call receives the panel-space release position.
            m_Active = false;
            MouseCaptureController.ReleaseMouse(target);
            e.StopPropagation();
 

            m_NodeTreeVisualizer.SplineIsActivelyDrawn = false;
            m_NodeTreeVisualizer.OnDragConnection(target, e.position);
        }
    }
}
