/*
 * Node that gathers the currently selected nodes into a group and exposes their import/export
 * ports as its own. TryCreateGroup scans the tree's selection. It rejects the group if a selected
 * ordinary node is wired to an unselected ordinary node. It pulls in unselected ImportExportNodes
 * found on such wires by selecting them. It then stamps every selected node with this group's id,
 * deselects it, and mirrors each collected ImportExportNode: every output becomes a group input
 * and every input a group output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class GroupNode:NodeBase, INodeBase
    {
        public static string NODE_GUID { get; } = "049fa8eb-977f-4908-96b3-93f9a3b1ac7d";
        public static string NODE_CLASS_NAME { get; } = "Group";
        public static bool IsSearchable => false;
        public override System.Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;

        Dictionary<Guid, InputBase> m_InputReferences = new Dictionary<Guid, InputBase>();
        Dictionary<Guid, OutputBase> m_OutputReferences = new Dictionary<Guid, OutputBase>();

        public GroupNode(NodeTree nodeTree, Guid nodeInstanceGuid):base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = VarMode.editable;
        }
        
        public GroupNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = VarMode.editable;
        }

        /// <summary>
        /// Returns false as soon as one selected ordinary node has an external reference. At that
        /// point no node has been tagged or deselected and no ports have been added, but
        /// ImportExportNodes selected by earlier checks stay selected.
        /// </summary>
        public bool TryCreateGroup()
        {
            var selectedNodes = new List<ImportExportNode>();
            foreach (var nodePair in NodeTree.NodeList)
            {
                var currentNode = nodePair.Value;
                if (currentNode.IsSelected)
                {
                    // ImportExportNodes are not checked for external wires; they form the group's
                    // boundary.
                    if (currentNode is ImportExportNode ioNode)
                    {
                        Debug.Log($"Add I/O Node with title {ioNode.Title}");
                        selectedNodes.Add(ioNode);
                    }
                    else
                    {
                        Debug.Log($"Add regular node with title {currentNode.Title}");
                        // if the node is not an IO Node, check for external references to other nodes that are 
                        // not selected. If found: Consider the group invalid
                        if (HasExternalReferences(currentNode))
                        {
                            return false;
                        }
                    }
                }
            }

            // Second pass over the selection. HasExternalReferences may have selected
            // ImportExportNodes that the first loop had already passed, so they are collected
            // here. Contains keeps nodes already in the list from being added twice.
            foreach (var nodePair in NodeTree.NodeList)
            {
                var currentNode = nodePair.Value;
                if (!currentNode.IsSelected)
                {
                    continue;
                }

                if (currentNode is ImportExportNode ioNode && !selectedNodes.Contains(ioNode))
                {
                    selectedNodes.Add(ioNode);
                }

                currentNode.Select(false);
                currentNode.GroupGuid = NodeInstanceGuid;
            }
            
            // Create the group IO variables
            foreach (var node in selectedNodes)
            {
                Debug.Log($"Inputs: {node.Inputs.Count}, Outputs: {node.Outputs.Count}");

                foreach (var output in node.Outputs)
                {
                    // Each member output gets a group input whose OutputReference is that output's
                    // OutputGuid. Flow ports use the flow symbol; all other types use the filled
                    // circle.
                    var input = new InputBase(NodeTree, NodeInstanceGuid, Guid.NewGuid(), output.DisplayName,
                        output.Type, output.Type == NodeFactory.VarType.Flow? SYMBOL_FLOW : SYMBOL_CIRCLE_FILLED);
                    input.OutputReference = output.OutputGuid;
                    Inputs.Add(input);
                }
                    
                foreach (var input in node.Inputs)
                {
                    var output = new OutputBase(NodeTree, NodeInstanceGuid, Guid.NewGuid(), input.DisplayName,
                        input.Type, input.Type == NodeFactory.VarType.Flow? SYMBOL_FLOW : SYMBOL_CIRCLE_FILLED
                        );
                    // Likewise, each group output references the member input's InputGuid. For
                    // example, an ImportExportNode with 2 inputs and 1 output adds 1 input and 2
                    // outputs to the group.
                    output.InputReference = input.InputGuid;
                    Outputs.Add(output);
                }
            }

            return true;
        }

        /// <summary>
        /// Follows every wire of nodeToCheck in both directions. For an input it goes through
        /// OutputReference to the output and that output's owner; for an output, through
        /// InputReference to the input and its owner. It ignores unset references, ids that
        /// FindOutput, FindInput or FindNode cannot resolve, and owners that are already selected.
        /// An unselected ImportExportNode owner is selected and checking continues. Any other
        /// unselected owner is logged and ends the check with true.
        /// </summary>
        private bool HasExternalReferences(NodeBase nodeToCheck)
        {
            foreach (var input in nodeToCheck.Inputs)
            {
                if (input.OutputReference != NodeTree.INVALID_GUID)
                {
                    var referencedOutput = NodeTree.FindOutput(input.OutputReference);
                    if (referencedOutput != null)
                    {
                        var referencedNode = NodeTree.FindNode(referencedOutput.OwnerGuid);
                        if (referencedNode != null)
                        {
                            if (!referencedNode.IsSelected)
                            {
                                if (referencedNode is ImportExportNode importExportNode)
                                {
                                    importExportNode.Select(true);
                                }
                                else
                                {
                                    Debug.LogError($"Group has external references to {referencedNode.Title}");
                                    return true;
                                }

                            }   
                        }
                    }
                }
            }
            
            foreach (var output in nodeToCheck.Outputs)
            {
                if (output.InputReference != NodeTree.INVALID_GUID)
                {
                    var referencedInput = NodeTree.FindInput(output.InputReference);
                    if (referencedInput != null)
                    {
                        var referencedNode = NodeTree.FindNode(referencedInput.OwnerGuid);
                        if (referencedNode != null)
                        {
                            if (!referencedNode.IsSelected)
                            {
                                if (referencedNode is ImportExportNode importExportNode)
                                {
                                    importExportNode.Select(true);
                                }
                                else
                                {
                                    Debug.LogError($"Group has external references to {referencedNode.Title}");
                                    return true;
                                }

                            }   
                        }
                    }
                }
            }

            return false;
        }
    }
}
