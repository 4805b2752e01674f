/*
 * Builds and drives a node editor in Unity UI Toolkit: it creates nested visual containers, places
 * each node and comment of a NodeTree into them, and paints the connection curves between
 * connectors. BuildPage creates the containers and starts a coroutine that shows a loading
 * overlay, lays out the nodes a frame later and then applies the stored zoom and pan state. Edits
 * such as dragging connections, moving, selecting or deleting nodes change the model and then call
 * ForceRedraw. ForceRedraw waits one frame so layout has settled, rebuilds the spline list from
 * connector positions, and repaints the workspace so OnRedraw can stroke the curves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.Manipulators;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Plugins;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Visualizes all data required to draw a node tree.
    /// </summary>
    public class NodeTreeVisualizer : MonoBehaviour
    {
        /// <summary>
        /// Draws a connecting spline from the 'From' position to 'To'.
        /// </summary>
        private class ConnectingSpline
        {
            /// <summary>
            /// Start point in the workspace's local space; CompileConnectingSplines stores the
            /// output connector's position here.
            /// </summary>
            public Vector2 From;
            /// <summary>
            /// End point in workspace-local space; CompileConnectingSplines stores the input
            /// connector's position here.
            /// </summary>
            public Vector2 To;
            public Color Color;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="from">The position to draw from.</param>
            /// <param name="to">The position to draw to.</param>
            /// <param name="color">The color to apply to the spline.</param>
            public ConnectingSpline(Vector2 from, Vector2 to, Color color)
            {
                From = from;
                To = to;
                Color = color;
            }
        }

        [SerializeField] StyleSheet m_StyleSheet;
        [SerializeField] GameObject m_SearchDialogPrefab;
        [SerializeField] GameObject m_LogicController;
        /// <summary>
        /// Upper bound on how far a Bezier control point sits from its end point in OnRedraw, which
        /// caps how wide a long curve can bow.
        /// </summary>
        [SerializeField] float m_Strength = 200f;
        /// <summary>
        /// Exposed through the LogicRunner property; this class only reads it.
        /// </summary>
        [SerializeField] LogicRunner m_LogicRunner;

        // draw helpers
        VisualElement m_NodeRoot;
        /// <summary>
        /// Holds the comment layer, the node layer and the loading overlay; OnRedraw is attached to
        /// its generateVisualContent, so every spline coordinate is in this element's local space.
        /// </summary>
        VisualElement m_Workspace;
        VisualElement m_CommentRoot;
        VisualElement m_Nodespace;

        /// <summary>
        /// Overlay that BuildNodesCoroutine shows while the node tree is laid out and hides again
        /// afterwards.
        /// </summary>
        VisualElement m_LoadingScreen;

        const string NAME_WORKSPACE = "NodeRoot";
        const string NAME_NODESPACE = "NodeSpace";

        VisualElement m_CurrentVisualElementFrom;
        VisualElement m_CurrentVisualElementTo;

        VisualElement m_VisualElementFrom;
        VisualElement m_VisualElementTo;

        WorkspaceZoom m_Zoomer;
        WorkspaceSelector m_Selector;
        WorkspaceCommentator m_Commentator;
        WorkspacePan m_Panner;
        NodeCopyPasteHandler m_CopyPasteHandler;

        SearchDialog m_SearchDialog;

        /// <summary>
        /// Used only to report the logic file path through CurrentFileNameAndPath.
        /// </summary>
        IReferenceProvider                        m_ReferenceProvider;
        /// <summary>
        /// Stays unset until VisualizeNodeTree runs inside BuildNodesCoroutine, one frame after
        /// BuildPage; members that read NodeList need it to be set.
        /// </summary>
        NodeTree                    m_NodeTree;

        /// <summary>
        /// Rebuilt as a new list by CompileConnectingSplines and emptied by HidePage; OnRedraw
        /// strokes one curve per entry.
        /// </summary>
        List<ConnectingSpline>     m_ConnectingSplines = new List<ConnectingSpline>();
        /// <summary>
        /// Start of the curve currently being dragged, in workspace-local coordinates, since
        /// OnRedraw paints it into the workspace.
        /// </summary>
        public Vector2             SplineDraw_From { get; set; }
        public Vector2             SplineDraw_To { get; set; }

        public VisualElement       Workspace  { get { return m_Workspace; } }
        public VisualElement       NodeRoot   { get { return m_NodeRoot; } }
        public VisualElement       CommentRoot{ get { return m_CommentRoot; } }
        public VisualElement       Nodespace  { get { return m_Nodespace; } }
        /// <summary>
        /// While true, OnRedraw paints a curve from SplineDraw_From to SplineDraw_To in SplineColor
        /// in addition to the stored connections.
        /// </summary>
        public bool                SplineIsActivelyDrawn { get; set; }
        public Color               SplineColor { get; set; }
        /// <summary>
        /// Selects the direction in which the dragged curve bends; see OnRedraw.
        /// </summary>
        public bool                DragIsFromOutput { get; set; }
        public Guid                DragSourceGuid { get; set; }

        public WorkspaceZoom       Zoomer            { get { return m_Zoomer; } }
        public WorkspaceSelector   WorkspaceSelector { get { return m_Selector; } }
        public WorkspaceCommentator Commentator      { get { return m_Commentator; } }
        public WorkspacePan        Panner            { get { return m_Panner; } }
        public NodeCopyPasteHandler CopyPasteHandler { get { return m_CopyPasteHandler; } }
        /// <summary>
        /// Forwards to the node tree, so it cannot be read before VisualizeNodeTree has assigned
        /// m_NodeTree.
        /// </summary>
        public Dictionary<Guid, NodeBase> NodeList   { get { return m_NodeTree.NodeList; } }
        public NodeTree            NodeTree          { get { return m_NodeTree; } }

        public LogicRunner         LogicRunner       { get { return m_LogicRunner; } }
        public List<GameObject>    LinearGoList      { get; set; }

        /// <summary>
        /// Zoom and pan state written by SaveCurrentZoomAndPanState; until then 1 and (0, 0).
        /// BuildNodesCoroutine applies these values after laying out the nodes.
        /// </summary>
        float m_ZoomFactor = 1.0f;
        Vector2 m_NodespaceLayoutPosition;

        public string CurrentFileNameAndPath { get { return m_ReferenceProvider.LoadedLocation.LogicPath; } }

        /// <summary>
        /// Construct and populate the visual node tree.
        /// </summary>
        /// <remarks>
        /// Call BuildPage only once during startup.
        /// </remarks>
        public void BuildPage(IReferenceProvider referenceProvider, NodeTree nodeTree, NodeFile nodeFile,
            VisualElement root)
        {
            // Stored first because CurrentFileNameAndPath reads it.
            m_ReferenceProvider = referenceProvider;

            // Creates a new set of containers and attaches them to root on every call.
            InitializeNodeTree(root);

            // avoid double registration of ondraw in case BuildPage is called multiple times
            m_Workspace.generateVisualContent -= OnRedraw;
            // The removal just before this is a no-op when OnRedraw is not attached, so after this
            // line the handler is attached exactly once.
            m_Workspace.generateVisualContent += OnRedraw;

            // focus must be on opened focusable (node editor), in this case after callback
            m_Nodespace.Focus();

            // The coroutine runs up to its first yield right away, so the loading overlay appears
            // now and the nodes are built on the next frame.
            StartCoroutine(BuildNodesCoroutine(nodeTree, nodeFile));

            // Built after the coroutine has only been started, so the tree is not yet visualized
            // at this point.
            m_CopyPasteHandler = new NodeCopyPasteHandler(referenceProvider, nodeTree, m_NodeRoot, this);
        }// BuildPage

        public void HidePage()
        {
            // Clearing the list and detaching OnRedraw stops any curves from being painted while
            // the page is hidden.
            m_ConnectingSplines.Clear();
            m_Workspace.generateVisualContent -= OnRedraw;

            CloseSearchDialog();
        }

        public void Visualize(NodeBase node, float left, float top)
        {
            // Packs the two coordinates into a vector and delegates to the Vector2 overload.
            Visualize(node, new Vector2(left, top));
        }

        public void Visualize(NodeBase node, Vector2 position)
        {
            // A null node is ignored and nothing is inserted.
            if (node is not null)
            {
                // The node inserts its own visual into the node layer at the given position.
                node.InsertVisual(this, m_Nodespace, position);
            }
        }

        public void VisualizeComment(Comment comment)
        {
            // Comments go into the node layer too; a null comment is skipped.
            comment?.Visualize(this, m_Nodespace);
        }

        public void SpawnSearchDialog(NodeFactory.VarType type, InputBase input, OutputBase output, Vector2 splinepoint)
        {
            // Works as a toggle: with no dialog a new one is created, otherwise the open one is
            // closed and no new one is opened.
            if (m_SearchDialog == null)
            {
                // The dialog is parented under the logic controller's transform, not under the UI
                // tree built here.
                var instance                = Instantiate(m_SearchDialogPrefab, m_LogicController.transform);
                m_SearchDialog              = instance.GetComponent<SearchDialog>();
                m_SearchDialog.Init(this, NodeTree);
                // The list is filtered by the type's enum name, so only entries matching the
                // dragged connector's type are shown.
                m_SearchDialog.ApplyFilterToListView(type.ToString());
                // Remembers the connectors and the drop point so the dialog can hook up whichever
                // node the user picks.
                m_SearchDialog.SetConnectionAnchor(input, output, splinepoint);
            }
            else
            {
                CloseSearchDialog();
            }
        }

        public void CloseSearchDialog()
        {
            if (m_SearchDialog != null)
            {
                // Destroying the GameObject and clearing the field lets the next SpawnSearchDialog
                // call create a fresh dialog.
                Destroy(m_SearchDialog.gameObject);
                m_SearchDialog = null;
            }
        }

        public void OnDragConnection(VisualElement sourcElement, Vector2 dropPositionInWorldSpace)
        {
            // Each end is looked up first by the dragged element and then by the drop point, in
            // opposite orders for input and output, so a drag started on either kind of connector
            // resolves both ends.
            var output = m_NodeTree.FindOutput(sourcElement);
            if (output is null)
            {
                output = m_NodeTree.FindOutput(dropPositionInWorldSpace);
            }

            var input = m_NodeTree.FindInput(dropPositionInWorldSpace);
            if (input is null)
            {
                input = m_NodeTree.FindInput(sourcElement);
            }

            // Both ends found: the output records the input's guid only if TryConnectTo succeeds.
            if (input != null && output != null)
            {
                if(input.TryConnectTo(output, true))
                {
                    output.InputReference = input.InputGuid;
                }
            }
            else if (input != null)
            {
                // Captured before clearing, because the link is removed below either way and this
                // flag alone decides whether a search dialog opens.
                var wasUnconnected = input.OutputReference == NodeTree.INVALID_GUID;

                // Breaks the back-reference on the output this input pointed to; a guid missing
                // from Outputs throws KeyNotFoundException, which is swallowed, so a stale
                // reference is still cleared below.
                if (input.OutputReference != NodeTree.INVALID_GUID)
                {
                    try
                    {
                        var otherOutput = this.NodeTree.Outputs[input.OutputReference];
                        if (otherOutput != null)
                            otherOutput.InputReference = NodeTree.INVALID_GUID;
                    }
                    catch (KeyNotFoundException)
                    {
                    }
                }

                input.OutputReference = NodeTree.INVALID_GUID;

                // Dropping a connected input on empty space only disconnects it; dropping an
                // unconnected one opens the search dialog filtered by its type, with a null
                // output.
                if (wasUnconnected)
                {
                    SpawnSearchDialog(input.Type, input, output, dropPositionInWorldSpace);
                }
            }
            else if (output != null)
            {
                // Mirrors the input branch: the link is cleared, and the search dialog opens only
                // if the output had no connection before.
                var wasUnconnected = output.InputReference == NodeTree.INVALID_GUID;

                if(output.InputReference != NodeTree.INVALID_GUID)
                {
                    // Looks up the linked input by guid through the Inputs indexer, with no
                    // handler for a missing key as in the input branch.
                    var otherInput = this.NodeTree.Inputs[output.InputReference];
                    if (otherInput != null)
                        otherInput.OutputReference = NodeTree.INVALID_GUID;
                }

                output.InputReference = NodeTree.INVALID_GUID;

                if (wasUnconnected)
                {
                    SpawnSearchDialog(output.Type, input, output, dropPositionInWorldSpace);
                }
            }
            else
            {
                Debug.LogError("I don't know how I got here");
            }

            // Runs on every path so the curves are rebuilt from the new references after layout.
            ForceRedraw();
        }

        public void DisconnectInput(InputBase input)
        {
            if (input == null)
            {
                return;
            }

            // Inputs without a valid connection return early, before any redraw is queued.
            if (!input.HasValidConnection())
            {
                return;
            }

            if (input.OutputReference != NodeTree.INVALID_GUID)
            {
                try
                {
                    // Clears the other side first so neither end keeps a reference to the link; a
                    // guid no longer in Outputs is ignored.
                    var otherOutput = this.NodeTree.Outputs[input.OutputReference];
                    if (otherOutput != null)
                        otherOutput.InputReference = NodeTree.INVALID_GUID;
                }
                catch (KeyNotFoundException)
                {
                }
            }

            input.OutputReference = NodeTree.INVALID_GUID;

            ForceRedraw();
        }

        public void DisconnectOutput(OutputBase output)
        {
            if (output == null)
            {
                return;
            }
            // Clears the linked input's reference and then this output's own, so neither end keeps
            // the link.
            if (output.InputReference != NodeTree.INVALID_GUID)
            {
                var otherInput = this.NodeTree.Inputs[output.InputReference];
                if (otherInput != null)
                    otherInput.OutputReference = NodeTree.INVALID_GUID;
            }
            output.InputReference = NodeTree.INVALID_GUID;
            ForceRedraw();
        }

        public void CompileConnectingSplines()
        {
            // Without a tree or node list the previous curves stay as they are.
            if (m_NodeTree == null || m_NodeTree.NodeList == null)
            {
                return;
            }

            // A new list, not a cleared one, so the list last used by OnRedraw is replaced as a
            // whole.
            m_ConnectingSplines = new List<ConnectingSpline>();

            foreach (var node in m_NodeTree.NodeList)
            {
                foreach (var input in node.Value.Inputs)
                {
                    // Data connections are collected from the input side, where each input holds
                    // one output reference; Exec connections are collected in the second pass from
                    // the output side.
                    if (input.Type != NodeFactory.VarType.Exec && input.HasValidConnection())
                    {
                        var fromWorld = input.ConnectorSymbol.worldBound.center;
                        // Connector centers come from world bounds and are converted to
                        // workspace-local space, which is where OnRedraw paints.
                        var from =  m_Workspace.WorldToLocal(fromWorld);

                        var output = m_NodeTree.FindOutput(input.OutputReference);
                        if (output == null)
                        {
                            Debug.LogError("Invalid output assignment!");
                            // An input pointing to an output that cannot be found is logged and
                            // reset, so it is skipped on later rebuilds.
                            input.ResetOutput();
                        }
                        else
                        {
                            var toWorld = output.ConnectorSymbol.worldBound.center;
                            var to = m_Workspace.WorldToLocal(toWorld);
                            // The output position goes into the spline's From and the input
                            // position into To, so every curve runs from output to input.
                            m_ConnectingSplines.Add(new ConnectingSpline(to, from, NodeTree.VarTypeColor(input.Type)));
                        }
                    }
                }
            }

            foreach (var node in m_NodeTree.NodeList)
            {
                foreach (var output in node.Value.Outputs)
                {
                    // Exec links are read from each output's InputReference; an output whose input
                    // cannot be found adds no curve.
                    if (output.Type == NodeFactory.VarType.Exec && output.InputReference != NodeTree.INVALID_GUID)
                    {
                        var input = m_NodeTree.FindInput(output.InputReference);
                        if (input != null)
                        {
                            var fromWorld = input.ConnectorSymbol.worldBound.center;
                            var from = m_Workspace.WorldToLocal(fromWorld);

                            var toWorld = output.ConnectorSymbol.worldBound.center;
                            var to = m_Workspace.WorldToLocal(toWorld);

                            // The colour comes from the input's type; an Exec output only reaches
                            // this line when linked to an input that was found.
                            m_ConnectingSplines.Add(new ConnectingSpline(to, from, NodeTree.VarTypeColor(input.Type)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// from must be the top-left and to the bottom-right world-space corner, because Contains
        /// compares them as minimum and maximum.
        /// </summary>
        public void RectSelect(Vector2 from, Vector2 to, bool addToSelection)
        {
            foreach(var node in m_NodeTree.NodeList)
            {
                var visualNode = node.Value;
                var visualRoot = visualNode.NodeBox;

                var minBounds = new Vector2(visualRoot.worldBound.x, visualRoot.worldBound.y);
                var maxBounds = new Vector2(visualRoot.worldBound.x + visualRoot.worldBound.width,
                                            visualRoot.worldBound.y + visualRoot.worldBound.height);

                // Only nodes lying fully inside the rectangle are selected; a node that only
                // overlaps it counts as outside.
                if(Contains(from, to, minBounds, maxBounds))
                {
                    visualNode.Select(true);
                }
                else
                {
                    // Without addToSelection, every node outside the rectangle is deselected, so
                    // the rectangle replaces the selection; with it, the earlier selection is
                    // kept.
                    if (!addToSelection)
                    {
                        visualNode.Select(false);
                    }
                }
            }
        }

        public void DeselectAll()
        {
            foreach(var node in m_NodeTree.NodeList)
            {
                var visualNode = node.Value;
                visualNode.Select(false);
            }
        }

        public NodeBase ClickSelect(Vector2 clickPoint, bool addToSelection, bool isToggleEnabled)
        {
            // Candidates come sorted topmost first, so the node drawn on top wins when boxes
            // overlap.
            var nodesOverPoint = FindAllNodesOverPoint(clickPoint);
            var visualNode     = (nodesOverPoint.Count > 0) ? nodesOverPoint[0] : null;
            if (visualNode == null)
            {
                // A click on empty space clears the whole selection, even when addToSelection is
                // set.
                DeselectAll();
                return null;
            }

            if(!addToSelection)
            {
                DeselectAll();
            }

            if(isToggleEnabled)
            {
                // With toggling on, a click flips the hit node's state, so it can also deselect.
                visualNode.Select(!visualNode.IsSelected);
            }
            else
            {
                visualNode.Select(true);
            }

            return visualNode;
        }

        public void ForceRedraw()
        {
            // Each call starts its own coroutine; see ForceRedrawCoroutine for why it waits a
            // frame.
            StartCoroutine(ForceRedrawCoroutine());
        }

        public void DeltaMoveSelection(Vector2 delta)
        {
            // find nodes to move and move them
            foreach(var node in m_NodeTree.NodeList)
            {
                var visualNode = node.Value;
                var visualRoot = visualNode.NodeBox;

                // Moves only selected nodes, by adding delta to their resolved layout position in
                // the node layer's space, so delta must be in those unscaled units.
                if(visualNode.IsSelected)
                {
                    visualRoot.style.left = visualRoot.layout.x + delta.x;
                    visualRoot.style.top = visualRoot.layout.y + delta.y;
                }
            }

            // Connector positions change with the nodes, so the curves must be rebuilt.
            ForceRedraw();
        }

        public void ScaleToFit()
        {
            // Starts with extreme values so the first node sets every bound.
            float minY = Int32.MaxValue, maxY = Int32.MinValue, minX = Int32.MaxValue, maxX = Int32.MinValue;

            foreach (var node in m_NodeTree.NodeList)
            {
                var visualNode = node.Value;

                // Bounds are world-space and cut down to whole numbers before being compared.
                minY = Math.Min(minY, (int)visualNode.NodeBox.worldBound.yMin);
                maxY = Math.Max(maxY, (int)visualNode.NodeBox.worldBound.yMax);
                minX = Math.Min(minX, (int)visualNode.NodeBox.worldBound.xMin);
                maxX = Math.Max(maxX, (int)visualNode.NodeBox.worldBound.xMax);
            }

            var xdelta = maxX - minX;
            var ydelta = maxY - minY;

            var xDesiredScaleFactor = m_Nodespace.worldBound.width / xdelta;
            var yDesiredScaleFactor = m_Nodespace.worldBound.height / ydelta;

            // The smaller ratio makes both axes fit: a 1000 by 600 node layer with nodes spanning
            // 2000 by 600 gives 0.5 and 1, so the zoom becomes 0.5.
            float zoomOutToFit =  MathF.Min(xDesiredScaleFactor, yDesiredScaleFactor);
            Zoomer.ZoomFactor = zoomOutToFit;
        }

        public static bool Contains(Vector2 containerLeftTop, Vector2 containerRightBottom,
                                    Vector2 nodeLeftTop, Vector2 nodeRightBottom)
        {
            // Edges count as inside: a node whose box shares an edge with the rectangle is still
            // contained.
            return containerLeftTop.x <= nodeLeftTop.x &&
                   containerLeftTop.y <= nodeLeftTop.y &&
                   containerRightBottom.x >= nodeRightBottom.x &&
                   containerRightBottom.y >= nodeRightBottom.y;
        }

        /// <summary>
        /// Focus on the given position.
        /// </summary>
        /// <param name="position">The position to focus on.</param>
        public void FocusOnPosition(Vector2 position)
        {
            // Resets to zoom 1 so the offsets below are in unscaled units.
            m_Zoomer.ZoomFactor = 1.0f;
            // Offsets the node layer so position ends up 650 right and 400 down from its origin;
            // for position (1000, 600) left becomes -350 and top -200.
            Nodespace.style.left = -(position.x - 650);
            Nodespace.style.top  = -(position.y - 400);

            ForceRedraw();
        }

        // keydown callback - Delete for deleting selected nodes
        void OnKeyDownReceived(KeyDownEvent e)
        {
            // Registered on m_NodeRoot, so key events on a focused descendant that bubble up also
            // reach this handler.
            switch (e.keyCode)
            {
                case KeyCode.Escape:
                {
                    CloseSearchDialog();
                    break;
                }

                case KeyCode.Delete:
                {
                    DeleteSelectedNodes();
                    break;
                }
            }
        }

        void DeleteSelectedNodes()
        {
            // Collecting first means the loop over NodeList finishes before any DestroyNode call
            // runs.
            List<NodeBase>              nodesToDestroy = new List<NodeBase>();

            // find nodes to destroy
            foreach(var node in NodeTree.NodeList)
            {
                var visualNode = node.Value;
                if(visualNode.IsSelected)
                {
                    nodesToDestroy.Add(visualNode);
                }
            }

            // destroy the selected nodes
            foreach(var node in nodesToDestroy)
            {
                // Each node handles its own teardown.
                node.DestroyNode();
            }

            ForceRedraw();
        }

        void InitializeNodeTree(VisualElement topRoot, float zoomFactor = 1.0f, float posX = 0f, float posY = 0f)
        {
            // node space
            m_NodeRoot = new VisualElement();
            // The style sheet is added on the outermost container so its classes apply to all
            // nested elements.
            m_NodeRoot.styleSheets.Add(m_StyleSheet);
            m_NodeRoot.AddToClassList("node_root");
            // Made focusable so it can receive key events itself.
            m_NodeRoot.focusable = true;
            m_NodeRoot.RegisterCallback<KeyDownEvent>(OnKeyDownReceived);

            topRoot.Add(m_NodeRoot);

            // workspace for comments
            m_Workspace = new VisualElement();
            // Laid out as a row; the comment layer and the node layer are sibling children of the
            // workspace.
            m_Workspace.style.flexDirection = FlexDirection.Row;
            m_Workspace.AddToClassList("workspace_root");
            // Repeats the background image on both axes, tiling it across the workspace.
            m_Workspace.style.backgroundRepeat =
                new BackgroundRepeat(Repeat.Repeat, Repeat.Repeat);
            m_NodeRoot.Add(m_Workspace);

            // comments
            m_CommentRoot = new VisualElement();
            m_CommentRoot.AddToClassList("comment_root");
            // The comment layer is added before the node layer.
            m_Workspace.Add(m_CommentRoot);

            // actual node space
            m_Nodespace = new VisualElement();
            m_Nodespace.AddToClassList("nodespace_root");
            m_Workspace.Add(m_Nodespace);

            // give behaviour to containers
            m_Zoomer = new WorkspaceZoom(m_Nodespace);
            // Zoom and selection act on the whole root; both manipulators are built around the
            // node layer.
            m_NodeRoot.AddManipulator(Zoomer);

            m_Selector = new WorkspaceSelector(m_Nodespace);
            m_NodeRoot.AddManipulator(m_Selector);

            // Created but not attached; ChangeCommentMode swaps it in for the selector.
            m_Commentator = new WorkspaceCommentator(m_Nodespace);

            m_Panner = new WorkspacePan(this);
            // Panning is attached to the workspace and gets this visualizer, not a single element.
            m_Workspace.AddManipulator(m_Panner);

            m_LoadingScreen = new VisualElement();
            m_LoadingScreen.AddToClassList("node-editor-loading-screen");
            // Added last, so among the workspace's children it is drawn on top; hidden until
            // BuildNodesCoroutine shows it.
            m_Workspace.Add(m_LoadingScreen);
            m_LoadingScreen.style.display = DisplayStyle.None;

            var loadingLabel = new Label();
            loadingLabel.AddToClassList("node-editor-loading-info-box");
            loadingLabel.text = "Loading node tree...";
            m_LoadingScreen.Add(loadingLabel);
        }

        /// <summary>
        /// Visualize the complete nodetree
        /// </summary>
        /// <param name="nodeFile">The savefile to use for grabbing node positions.</param>
        /// <param name="nodeTree">The nodetree to visualize.</param>
        public void VisualizeNodeTree(NodeFile nodeFile, NodeTree nodeTree)
        {
            // Assigned before the null check, so a null tree is stored too and NodeList reads then
            // fail.
            m_NodeTree = nodeTree;
            if(nodeFile is null || nodeTree is null)
            {
                return;
            }

            // Sentinel meaning no node was placed yet; it is replaced by the first visible node.
            var startPos = new Vector2(float.MaxValue, float.MaxValue);

            // Clears the node layer before placing comments and nodes again.
            m_Nodespace.Clear();

            // First stage - visualize node comments
            foreach(var comment in nodeTree.Comments)
            {
                VisualizeComment(comment);
            }

            // Second stage - visualize and find first node of the nodetree
            var toRemove = new List<NodeBase>();

            foreach (var node in m_NodeTree.NodeList)
            {
                try
                {
                    var visualNode = node.Value;

                    // A node that fails Validate is marked for removal; it is still placed below
                    // if it is in the current group.
                    if (!visualNode.Validate())
                    {
                        toRemove.Add(visualNode);
                    }

                    // Only nodes in the current group are placed; other groups stay in the tree
                    // without a visual.
                    if (visualNode.GroupGuid == nodeTree.CurrentGroupGuid)
                    {
                        // A node with no saved position throws KeyNotFoundException here, and the
                        // catch below removes it from the tree.
                        Vector2 position = nodeFile.NodePosition[node.Key];

                        Visualize(visualNode, position);

                        // Tracks the leftmost node; y is copied along with x, so it is that node's
                        // y, not the smallest y.
                        if (position.x < startPos.x)
                        {
                            startPos.x = position.x;
                            startPos.y = position.y;
                        }
                    }
                }
                catch (Exception)
                {
                    toRemove.Add(node.Value);
                }
            }

            // Removal happens after the loop so NodeList is not changed while it is enumerated.
            foreach (var n in toRemove)
            {
                Debug.LogWarning("Invalid node: " + n.Title + ". Removed from Node Tree.");
                n.DestroyNode();
            }

            // Still the sentinel when no node of the current group was placed; it falls back to
            // the origin.
            if (startPos.x == float.MaxValue)
            {
                startPos = Vector2.zero;
            }
            // Pans so the leftmost node sits 50 units right and 500 down; a start of (200, 120)
            // gives left -150 and top 380.
            Nodespace.style.left = -startPos.x + 50;
            Nodespace.style.top = -startPos.y + 500;

            ForceRedraw();
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Save the current per-graph zoom and pan state.
        /// </summary>
        public void SaveCurrentZoomAndPanState()
        {
            // Reads the resolved layout position rather than the style value, so it holds the
            // position actually shown.
            m_NodespaceLayoutPosition = Nodespace.layout.position;
            m_ZoomFactor = m_Zoomer.ZoomFactor;
        }

        /// <summary>
        /// Applies the saved pan and zoom state to the current nodetree.
        /// </summary>
        public void ApplySavedZoomAndPanState()
        {
            // Writes the saved position back as style offsets, the same properties the pan and
            // focus code set.
            m_Zoomer.ZoomFactor = m_ZoomFactor;
            Nodespace.style.left = m_NodespaceLayoutPosition.x;
            Nodespace.style.top = m_NodespaceLayoutPosition.y;
        }

        public void ChangeCommentMode(bool isCommentModeOn)
        {
            // Only one of selector and commentator is attached at a time, so a drag either selects
            // or makes a comment.
            if (isCommentModeOn)
            {
                m_NodeRoot.RemoveManipulator(m_Selector);
                m_NodeRoot.AddManipulator(m_Commentator);
            }
            else
            {
                m_NodeRoot.AddManipulator(m_Selector);
                m_NodeRoot.RemoveManipulator(m_Commentator);
            }
        }

        void OnRedraw(MeshGenerationContext ctx)
        {
            var painter = ctx.painter2D;

            // Line width grows with zoom within 1 to 14: zoom 0.2 gives 0.6, raised to 1, and zoom
            // 5 gives 15, lowered to 14.
            var size = 3 * Zoomer.ZoomFactor;
            size = Math.Clamp(size, 1, 14);

            // actively drawn spline from node dot to cursor position
            if (SplineIsActivelyDrawn)
            {
                // Control-point offset is half the end-point distance, at least 10 and at most
                // m_Strength; ends 300 apart give 150, ends 1000 apart give 500, capped to 200
                // with the default strength.
                var distance = Math.Min(Math.Max((SplineDraw_From - SplineDraw_To).magnitude / 2, 10f), m_Strength);
                // A negative offset for drags from an input mirrors the curve, so it leaves an
                // input on the left instead of the right.
                distance *= DragIsFromOutput ? 1 : -1;

                painter.strokeColor = SplineColor;
                painter.BeginPath();
                painter.lineWidth = size;
                painter.MoveTo(SplineDraw_From);

                // Both control points move only horizontally, so the curve leaves and enters each
                // end horizontally.
                var c1 = new Vector2(SplineDraw_From.x + distance, SplineDraw_From.y);
                var c2 = new Vector2(SplineDraw_To.x - distance, SplineDraw_To.y);

                painter.BezierCurveTo(c1, c2, SplineDraw_To);

                painter.Stroke();
            }

            // connection splines from input to output
            foreach (var connection in m_ConnectingSplines)
            {
                // a - distance of control point from start/end point, computed based on distance between start and end points
                //     min value if no set to 10 to make sure control points are in place, and max value to ensure nice looking curve
                var a = Math.Min(Math.Max((connection.From - connection.To).magnitude / 2, 10f), m_Strength);

                painter.strokeColor = connection.Color;
                painter.BeginPath();
                painter.lineWidth = size;
                painter.MoveTo(connection.From);

                // From is the output connector, so the curve leaves it to the right and enters the
                // input from the left.
                var c1 = new Vector2(connection.From.x + a, connection.From.y);
                var c2 = new Vector2(connection.To.x - a, connection.To.y);

                painter.BezierCurveTo(c1, c2, connection.To);

                painter.Stroke();
            }
        }

        IEnumerator BuildNodesCoroutine(NodeTree nodeTree, NodeFile nodeFile)
        {
            m_LoadingScreen.style.display = DisplayStyle.Flex;
            // Waits one frame so the overlay is shown before the layout work starts.
            yield return null;

            VisualizeNodeTree(nodeFile, nodeTree);

            // Applies the stored zoom and pan after VisualizeNodeTree, which replaces the offset
            // it just set; before any save these are 1 and (0, 0).
            m_Zoomer.ZoomFactor = m_ZoomFactor;
            Nodespace.style.left = m_NodespaceLayoutPosition.x;
            Nodespace.style.top = m_NodespaceLayoutPosition.y;

            ForceRedraw();

            // One more frame passes before the overlay is hidden.
            yield return null;

            m_LoadingScreen.style.display = DisplayStyle.None;
        }

        IEnumerator ForceRedrawCoroutine()
        {
            // wait for next frame, because workspace gets size when new node is added
            yield return null;

            // By now the newly added elements have a layout, so connector world bounds give
            // correct spline ends.
            CompileConnectingSplines();
            m_Workspace.MarkDirtyRepaint();
        }

        /// <summary>
        /// Finds all nodes under the given world space point, topmost drawn node first.
        /// </summary>
        /// <param name="point">The point in world space.</param>
        public List<NodeBase> FindAllNodesOverPoint(Vector2 point)
        {
            var nodesOverPoint = new List<NodeBase>();

            foreach (var node in m_NodeTree.NodeList)
            {
                var visualNode = node.Value;
                var visualRoot = visualNode.NodeBox;

                // The world-space point is converted into each node box's local space before the
                // hit test.
                if (visualRoot.ContainsPoint(visualRoot.WorldToLocal(point)))
                {
                    nodesOverPoint.Add(visualNode);
                }
            }

            // sort by draw order, last drawn child first
            var sortedNodes = new List<NodeBase>();
            // Walks the node layer's children from last to first, because later children are drawn
            // above earlier ones; a hit node whose box is not a direct child of the node layer is
            // left out.
            for (int i = m_Nodespace.childCount - 1; i >= 0; i--)
            {
                foreach (var visualNode in nodesOverPoint)
                {
                    if (m_Nodespace[i] == visualNode.NodeBox)
                    {
                        sortedNodes.Add(visualNode);
                        break;
                    }
                }
            }

            // Empty when no node is under the point; ClickSelect relies on index 0 being the
            // topmost node.
            return sortedNodes;
        }
    }
}
