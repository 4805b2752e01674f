using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Nodes.IO;
using Newtonsoft.Json;
using WorldBuilder.Plugins;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Copies the selected nodes to the system clipboard as JSON and pastes them back at the mouse
    /// position. On paste it restores the connections among the pasted nodes.
    /// </summary>
    public class NodeCopyPasteHandler
    {
        private NodeTree m_NodeTree;
        private IReferenceProvider m_ReferenceProvider;
        private NodeTreeVisualizer m_NodeTreeVisualizer; // There could be the case that this is outside of the scene (not serializable).

        private bool m_MouseInNodeRoot = false;
        private List<Guid> m_LastPastedNodes;

        public bool MouseInNodeRoot => m_MouseInNodeRoot;

        public NodeCopyPasteHandler(IReferenceProvider referenceProvider, NodeTree nodeTree, VisualElement nodeRoot, NodeTreeVisualizer nodeTreeVisualizer)
        {
            this.m_ReferenceProvider = referenceProvider;
            this.m_NodeTree = nodeTree;
            this.m_NodeTreeVisualizer = nodeTreeVisualizer;

            // Register callbacks
            nodeRoot.RegisterCallback<PointerEnterEvent>(OnMouseEnterNodeRoot);
            nodeRoot.RegisterCallback<PointerLeaveEvent>(OnMouseLeaveNodeRoot);
        }

        public List<NodeBase> Copy()
        {
            List<NodeBase> selectedNodes = new List<NodeBase>();
            foreach(NodeBase node in m_NodeTree.NodeList.Values)
            {
                if(node.IsSelected == true)
                {
                    selectedNodes.Add(node);
                }
            }

            // Serialized before Cut destroys anything, because the positions are read from the
            // live NodeBox bounds.
            GUIUtility.systemCopyBuffer = SerializeNodesData(selectedNodes);
            return selectedNodes;
        }

        public void Cut()
        {
            // Loops over the returned list rather than NodeList, so destroying nodes does not
            // change the collection being enumerated.
            List<NodeBase> selectedNodes = Copy();
            foreach(NodeBase node in selectedNodes)
            {
                // Node will be automatically deselected when it is destroyed
                node.DestroyNode();
            }

            m_NodeTreeVisualizer.ForceRedraw();
        }

        public void Paste()
        {
            PasteNodeGroup(GUIUtility.systemCopyBuffer);
        }

        public void DestroyLastPastedNodes()
        {
            if (m_LastPastedNodes == null) { return; }

            foreach (Guid nodeGuid in m_LastPastedNodes)
            {
                // Every stored guid must still be in NodeList, because the indexer throws for a
                // missing key.
                m_NodeTree.NodeList[nodeGuid].DestroyNode();
            }

            m_NodeTreeVisualizer.ForceRedraw();
        }

        private void OnMouseEnterNodeRoot(PointerEnterEvent ev)
        {
            m_MouseInNodeRoot = true;
        }

        private void OnMouseLeaveNodeRoot(PointerLeaveEvent ev)
        {
            m_MouseInNodeRoot = false;
        }

        private string SerializeNodesData(List<NodeBase> selectedNodes)
        {
            List<NodeCopy> nodeCopies = new List<NodeCopy>();

            foreach(NodeBase node in selectedNodes)
            {
                NodeCopy copy = new NodeCopy(node.GetType(),
                    node.NodeClassGuid,
                    node.NodeBox.worldBound.position,
                    node.NodeInstanceGuid,
                    GetOutputGuids(node),
                    GetOutputReferences(node));

                nodeCopies.Add(copy);
            }

            return JsonConvert.SerializeObject(new NodeGroupCopy(nodeCopies));
        }

        private void PasteNodeGroup(string serializedNodeGroup)
        {
            NodeGroupCopy nodeGroupCopy;
            try
            {
                nodeGroupCopy = JsonConvert.DeserializeObject<NodeGroupCopy>(serializedNodeGroup);
            }
            catch (JsonException)
            {
                // A clipboard that is not valid JSON for this format makes paste do nothing,
                // without a message.
                return;
            }
            if (nodeGroupCopy == null || nodeGroupCopy.NodeCopies == null) { return; }
            // An empty copy list yields null here. This does no harm, because CreateNewNode is
            // then never called.
            NodeCopy referenceNodeCopy = GetLeftmostCopiedNode(nodeGroupCopy);

            // Read once, so every node in the group is offset from the same cursor point.
            Vector2 mouseUICoordinates = UICoordinates(Input.mousePosition);

            // Iterate over all node copies and try to create the copied nodes
            // Note that all nodes are created before trying to assign inputs to make sure that all possible internal connections can be established
            foreach (NodeCopy nodeCopy in nodeGroupCopy.NodeCopies)
            {
                NodeBase copyNode = CreateNewNode(nodeCopy, referenceNodeCopy, mouseUICoordinates);

                if (copyNode == null)
                {
                    nodeCopy.SetIsInvalid(true);
                }
                else
                {
                    nodeCopy.SetNewNode(copyNode);

                    // Deselect original nodes and select the copied nodes instead
                    if (m_NodeTree.NodeList.ContainsKey(nodeCopy.OriginalInstanceGuid))
                    {
                        m_NodeTree.NodeList[nodeCopy.OriginalInstanceGuid].Select(false);
                    }
                    copyNode.Select(true);
                }
            }

            // Store new last pasted nodes
            m_LastPastedNodes = new List<Guid>();

            // Setup node connections
            List<NodeCopy> invalidNodes = new List<NodeCopy>();
            // This second pass runs after every copy has its NewNode, so a connection can target a
            // node created later in the list.
            foreach (NodeCopy nodeCopy in nodeGroupCopy.NodeCopies)
            {
                // Skip nodes that could not be created
                if(nodeCopy.IsInvalid)
                {
                    invalidNodes.Add(nodeCopy);
                    continue;
                }

                // Iterate over all inputs of a node and try to restore connected outputs
                for (int j = 0; j < nodeCopy.NewNode.Inputs.Count; j++)
                {
                    // If a node does not have any connected outputs, skip it
                    Guid outputReference = nodeCopy.OriginalOutputReferences[j];
                    if (outputReference == Guid.Empty)
                    {
                        continue;
                    }

                    // Iterate over all node copies and try to restore all connections of the input node
                    TryConnectToOutput(outputReference, nodeCopy, nodeGroupCopy.NodeCopies, j);
                }
                // Copies that could not be created are left out, so undo only touches nodes that
                // actually exist.
                m_LastPastedNodes.Add(nodeCopy.NewNode.NodeInstanceGuid);
            }

            
            // Rebuilds the guid lookup tables so the new inputs and outputs can be found by guid.
            m_NodeTree.CompileIO();
            m_NodeTreeVisualizer.ForceRedraw();
            
            if (invalidNodes.Count > 0)
            {
                string message = "";
                foreach (NodeCopy invalidNode in invalidNodes)
                {
                    message += $" {invalidNode.Type}";
                }
                m_ReferenceProvider.PopupSystem.ShowErrorPopup("Failed to paste nodes of types: "+message);
            }
        }

        private Vector2 UICoordinates(Vector2 mousePosition)
        {
            float width = m_ReferenceProvider.HUD_UIRoot.worldBound.width;
            float height = m_ReferenceProvider.HUD_UIRoot.worldBound.height;
            // Scales screen pixels to the HUD root size and flips y, because screen space has its
            // origin at the bottom left and the UI origin is at the top left. Example: screen
            // 1920x1080, HUD 960x540, mouse (960,270) gives (480,405).
            return new Vector2(Input.mousePosition.x * width / Screen.width, (Screen.height - mousePosition.y) * height / Screen.height);
        }

        private NodeCopy GetLeftmostCopiedNode(NodeGroupCopy nodeGroupCopy)
        {
            float minX = float.MaxValue;
            NodeCopy leftMostNode = null;
            foreach (NodeCopy node in nodeGroupCopy.NodeCopies)
            {
                // The strict comparison keeps the first node when several share the smallest x.
                if (minX > node.Position.x)
                {
                    minX = node.Position.x;
                    leftMostNode = node;
                }
            }
            return leftMostNode;
        }

        private List<Guid> GetOutputGuids(NodeBase node)
        {
            List<Guid> outputGuids = new List<Guid>();

            foreach (OutputBase output in node.Outputs)
            {
                outputGuids.Add(output.OutputGuid);
            }
            return outputGuids;
        }

        private List<Guid> GetOutputReferences(NodeBase node)
        {
            List<Guid> outputReferences = new List<Guid>();

            foreach (InputBase input in node.Inputs)
            {
                // One entry per input, in input order, with Guid.Empty for an unconnected input,
                // so index j matches Inputs[j] on paste.
                if (!input.HasValidConnection() || input.OutputReference == Guid.Empty)
                {
                    outputReferences.Add(Guid.Empty);
                    continue;
                }
                outputReferences.Add(input.OutputReference);
            }
            return outputReferences;
        }

        private NodeBase CreateNewNode(NodeCopy nodeCopy, NodeCopy referenceNodeCopy, Vector2 mouseUICoordinates)
        {
            // Resolve the type from the node copy and create a new node instance from it
            NodeFactory.NodeDescription nodeDescription = m_NodeTree.NodeFactory.GetNodeDescription(nodeCopy.ClassGuid);
            if (nodeDescription == null) { return null; }
            NodeBase copyNode = m_NodeTree.NodeFactory.CreateNode(m_NodeTree, nodeDescription.create);
            if (copyNode == null) { return null; }

            // First calculate the position of the new node in world coordinates, then transform it into the coordinate frame of the node tree visualizer (nodespace)
            Vector2 worldCoords = mouseUICoordinates + nodeCopy.Position - referenceNodeCopy.Position;
            Vector2 localCoords = m_NodeTreeVisualizer.Nodespace.WorldToLocal(worldCoords);

            // Create a visualization of this node from the NodeTreeVisualizer
            m_NodeTreeVisualizer.Visualize(copyNode, localCoords);

            return copyNode;
        }

        private void TryConnectToOutput(Guid outputReference, NodeCopy nodeWithInputConnection, List<NodeCopy> nodeCopies, int inputIndex)
        {
            // Iterate over all nodes to find out if the original instance guid matches any output guid
            foreach (NodeCopy nodeCopy in nodeCopies)
            {
                // Skipping the input's own copy means a node's connection to itself is not
                // restored.
                if (nodeCopy.IsInvalid || nodeCopy == nodeWithInputConnection)
                {
                    continue;
                }

                // Iterate over all outputs of the connecting node to find output instance guids that match
                for (int k = 0; k < nodeCopy.OriginalOutputGuids.Count; k++)
                {
                    // If the found output matches the output of the input, make a connection
                    if (outputReference == nodeCopy.OriginalOutputGuids[k])
                    {
                        MakeConnection(nodeWithInputConnection.NewNode, nodeCopy.NewNode, inputIndex, k);
                    }
                }
            }
        }

        private void MakeConnection(NodeBase newNodeWithInputConnection, NodeBase newNodeWithOutputConnection, int inputIndex, int outputIndex)
        {
            InputBase input = newNodeWithInputConnection.Inputs[inputIndex];
            OutputBase output = newNodeWithOutputConnection.Outputs[outputIndex];

            input.OutputReference = output.OutputGuid;
            // An output stores a single InputReference. If several pasted inputs connect to it,
            // only the last one assigned is kept.
            output.InputReference = input.InputGuid;
        }
    }
}
