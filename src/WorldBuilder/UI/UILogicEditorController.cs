using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Plugins;
using WorldBuilder.Signals;

namespace WorldBuilder.UI
{
    /// <summary>The side bar's logic page: opening it shows the loaded location's node tree in the node editor, closing it
    /// hides the editor and keeps the edited logic.</summary>
    public class UILogicEditorController : MonoBehaviour
    {
        [SerializeField] private ReferenceProvider m_ReferenceProvider;
        [SerializeField] private LogicRunner m_LogicRunner;
        [SerializeField] private NodeTreeVisualizer m_NodeTreeVisualizer;

        private const string COMMENT_MODE_TOGGLE_NAME = "CommentModeToggle";
        private const string SIGNAL_NODES_NAME = "SignalNodes";
        private const string OBJECT_NODES_NAME = "ObjectNodes";

        // A signal's setter/getter node and event node, by the signal's type (their only creator is NodeFactory.CreateVarNode).
        private static readonly Dictionary<SignalTypes, (string node, string eventNode)> SIGNAL_NODE_GUIDS = new Dictionary<SignalTypes, (string, string)>
        {
            // Each signal type maps to its pair of node GUIDs. A signal whose type is missing here
            // throws KeyNotFoundException when picked.
            [SignalTypes.Bool] = (BoolSignalNode.NODE_GUID, BoolSignalEventNode.NODE_GUID),
            [SignalTypes.Int] = (IntSignalNode.NODE_GUID, IntSignalEventNode.NODE_GUID),
            [SignalTypes.Float] = (FloatSignalNode.NODE_GUID, FloatSignalEventNode.NODE_GUID),
            [SignalTypes.String] = (StringSignalNode.NODE_GUID, StringSignalEventNode.NODE_GUID),
            [SignalTypes.Object] = (ObjectSignalNode.NODE_GUID, ObjectSignalEventNode.NODE_GUID),
        };

        private bool m_IsOpen;

        public void BuildPage(bool open, VisualElement pageRoot)
        {
            // A call with the state already in effect is ignored, so the editor is neither rebuilt
            // nor hidden twice.
            if (open == m_IsOpen)
                return;

            m_IsOpen = open;
            if (open)
            {
                // The node editor is built first; the controls inserted below are then placed
                // above it at index 0, 1 and 2.
                pageRoot.Clear(); // the editor is built anew each time the page opens
                m_NodeTreeVisualizer.BuildPage(m_ReferenceProvider, m_LogicRunner.LocationNodeTree, m_LogicRunner.LocationNodeFile, pageRoot);

                // While the comment mode is on, a rectangle drawn on the workspace becomes a comment; drawing one ends it.
                Toggle commentMode = new Toggle("Comment mode") { name = COMMENT_MODE_TOGGLE_NAME };
                commentMode.RegisterValueChangedCallback(evt => m_NodeTreeVisualizer.ChangeCommentMode(evt.newValue));
                // Finishing a comment resets the toggle, whose value callback then turns comment
                // mode off in the visualizer.
                m_NodeTreeVisualizer.Commentator.OnCommentingFinished += () => commentMode.value = false;
                pageRoot.Insert(0, commentMode);

                // The location's signals (a setter/getter and an event node each) and objects (a Scene Object node), a dropdown each.
                NodeTree nodeTree = m_LogicRunner.LocationNodeTree;
                List<SignalBase> signals = SignalsManager.Instance.Signals;
                List<ObjectIdentifierData> objects = ObjectManager.Instance.Objects;
                // There are two entries per signal, the plain name and then the name + " (event)".
                // An index of -1 starts with nothing selected.
                DropdownField signalNodes = new DropdownField("Signal node", signals.SelectMany(signal => new[] { signal.Name, signal.Name + " (event)" }).ToList(), -1) { name = SIGNAL_NODES_NAME };
                signalNodes.RegisterValueChangedCallback(evt =>
                {
                    // index / 2 picks the signal and index % 2 picks plain or event. For example,
                    // index 5 means signal 2, event node.
                    SignalBase signal = signals[signalNodes.index / 2];
                    (string node, string eventNode) = SIGNAL_NODE_GUIDS[signal.SignalType];
                    AddNode(signalNodes, nodeTree.NodeFactory.CreateVarNode(nodeTree, signal.Id, Guid.Parse(signalNodes.index % 2 == 0 ? node : eventNode)));
                });
                DropdownField objectNodes = new DropdownField("Scene Object", objects.Select(objectData => objectData.Name).ToList(), -1) { name = OBJECT_NODES_NAME };
                objectNodes.RegisterValueChangedCallback(evt =>
                {
                    // Scene Object nodes get a fresh Guid and are added to the tree here before
                    // they are shown.
                    NodeBase node = new GameObjectNode(nodeTree, Guid.NewGuid(), objects[objectNodes.index].Guid);
                    nodeTree.AddNode(node);
                    AddNode(objectNodes, node);
                });
                pageRoot.Insert(1, signalNodes);
                pageRoot.Insert(2, objectNodes);
            }
            else
            {
                // Closing hides the editor and notifies the runner. The page elements stay until
                // the next opening clears them.
                m_NodeTreeVisualizer.HidePage();
                m_LogicRunner.OnLogicEditorClosed();
            }
        }

        /// <summary>Shows the added node in the middle of the workspace, as the search dialog places a node, and empties the dropdown.</summary>
        private void AddNode(DropdownField dropdown, NodeBase node)
        {
            // The node is placed at the centre of the visible node root, converted into node-space
            // coordinates.
            m_NodeTreeVisualizer.Visualize(node, m_NodeTreeVisualizer.Nodespace.WorldToLocal(m_NodeTreeVisualizer.NodeRoot.worldBound.center));
            // IO is recompiled and the view redrawn after each added node.
            m_NodeTreeVisualizer.NodeTree.CompileIO();
            m_NodeTreeVisualizer.ForceRedraw();
            // The dropdown is reset without notifying, so the reset adds no node and the same
            // entry can be picked again.
            dropdown.SetValueWithoutNotify(null);
        }
    }
}
