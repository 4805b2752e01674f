/*
 * Creates a comment area by dragging a rectangle with the left button, with or without Ctrl. On
 * press it inserts a temporary element styled as the selection rectangle into the workspace at the
 * press point, in NodeRoot-local coordinates. Each move resizes it after sorting the corners, so
 * any drag direction gives a positive width and height. On release it builds a Comment from the
 * sorted rectangle in Nodespace-local coordinates, adds it to the node tree and visualizes it,
 * removes the temporary element and raises OnCommentingFinished. The visualizer is looked up in
 * the scene when the manipulator is constructed, not passed in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Nodes;

namespace Worldbuilder.Nodes.Manipulators
{
    public class WorkspaceCommentator : PointerManipulator
    {
        const string COMMENTATOR_RECT_STYLE = "commentator_rect";
        VisualElement m_NodeSpace;
        NodeTreeVisualizer m_NodeTreeVisualizer;

        /// <summary>
        /// True between an accepted press and its release; IsCommenting exposes it.
        /// </summary>
        bool m_IsCommenting;
        /// <summary>
        /// Kept in panel coordinates and converted again on every use.
        /// </summary>
        Vector2 m_CommentingStart;
        Vector2 m_CommentingEnd;
        VisualElement m_CommentVisual;

        int m_PointerId;

        /// <summary>
        /// Raised at the end of a release, after the comment has been added and the temporary
        /// rectangle removed.
        /// </summary>
        public event System.Action OnCommentingFinished;

        public bool IsCommenting { get { return m_IsCommenting; } }

        public WorkspaceCommentator(VisualElement nodeSpace)
        {
            m_NodeSpace = nodeSpace;
            // FindObjectOfType returns the first active NodeTreeVisualizer in the scene, or null
            // if none exists yet when this is constructed.
            m_NodeTreeVisualizer = GameObject.FindObjectOfType<NodeTreeVisualizer>();
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Control });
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
            if(m_IsCommenting)
            {
                e.StopImmediatePropagation();
                return;
            }

            if (!CanStartManipulation(e))
                return;

            target.CapturePointer(m_PointerId);
            e.StopPropagation();

            InitializeCommenting(e);
        }

        protected void OnPointerMove(PointerMoveEvent e)
        {
            if (m_IsCommenting && target.HasPointerCapture(m_PointerId))
            {
                Commenting(e);
                e.StopPropagation();
            }
        }

        protected void OnPointerUp(PointerUpEvent e)
        {
            if (!m_IsCommenting || !target.HasPointerCapture(m_PointerId) || !CanStopManipulation(e))
                return;

            EndCommenting(e);
            MouseCaptureController.ReleaseMouse(target);
            e.StopPropagation();
        }

        void InitializeCommenting(PointerDownEvent e)
        {
            m_IsCommenting = true;
            m_PointerId = e.pointerId;

            m_CommentVisual = new VisualElement();
            m_CommentVisual.AddToClassList(COMMENTATOR_RECT_STYLE);
            // Index 0 puts the rectangle first among the workspace's children, so it draws beneath
            // elements added after it.
            m_NodeTreeVisualizer.Workspace.Insert(0, m_CommentVisual);

            Vector2 pos = m_NodeTreeVisualizer.NodeRoot.WorldToLocal(e.position);
            m_CommentVisual.style.top = pos.y;
            m_CommentVisual.style.left = pos.x;
            // Starts as a 1x1 box at the press point until the first move resizes it.
            m_CommentVisual.style.width = 1;
            m_CommentVisual.style.height = 1;

            m_CommentingStart = e.position;
            target.CapturePointer(m_PointerId);
            e.StopPropagation();
        }

        void Commenting(PointerMoveEvent e)
        {
            Vector2 start = m_NodeTreeVisualizer.NodeRoot.WorldToLocal(m_CommentingStart);
            Vector2 end = m_NodeTreeVisualizer.NodeRoot.WorldToLocal(e.position);

            Vector2 topLeft = start;
            Vector2 bottomRight = end;
            // Corners are sorted per axis: a start of (50,80) and an end of (20,100) give a
            // top-left of (20,80) and a bottom-right of (50,100), so the box is 30 wide and 20
            // high.
            if(start.x > end.x) { topLeft.x = end.x; bottomRight.x = start.x; }
            if(start.y > end.y) { topLeft.y = end.y; bottomRight.y = start.y; }

            m_CommentVisual.style.left = topLeft.x;
            m_CommentVisual.style.top = topLeft.y;
            m_CommentVisual.style.width = System.Math.Abs(topLeft.x - bottomRight.x);
            m_CommentVisual.style.height = System.Math.Abs(topLeft.y - bottomRight.y);
        }

        void EndCommenting(PointerUpEvent e)
        {
            Vector2 start = m_NodeTreeVisualizer.Nodespace.WorldToLocal(m_CommentingStart);
            Vector2 end = m_NodeTreeVisualizer.Nodespace.WorldToLocal(e.position);

            Vector2 topLeft = start;
            Vector2 bottomRight = end;
            if(start.x > end.x) { topLeft.x = end.x; bottomRight.x = start.x; }
            if(start.y > end.y) { topLeft.y = end.y; bottomRight.y = start.y; }

            Comment comment = new Comment();
            comment.Position = topLeft;
            // Size comes from the sorted corners, so it matches the rectangle drawn during the
            // drag.
            comment.Size = new Vector2(System.Math.Abs(topLeft.x - bottomRight.x), System.Math.Abs(topLeft.y - bottomRight.y));

            // Added to the tree before it is visualized.
            m_NodeTreeVisualizer.NodeTree.AddComment(comment);
            m_NodeTreeVisualizer.VisualizeComment(comment);

            // The flag is cleared before the event fires, so listeners see IsCommenting as false.
            m_IsCommenting = false;
            m_NodeTreeVisualizer.Workspace.Remove(m_CommentVisual);
            m_CommentVisual = null;
            MouseCaptureController.ReleaseMouse(target);
            e.StopPropagation();

            OnCommentingFinished?.Invoke(); 
        }
    }
}
