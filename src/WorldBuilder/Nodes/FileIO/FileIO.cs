/*
 * Converts a node tree to a JSON document and back. SaveToJsonString copies the tree's comments,
 * then for every node writes an entry with its identity, class, group, title, variable mode and
 * the guids of its inputs and outputs. Output values go into one dictionary per value type keyed
 * by output guid, optional extra data goes into StringList under a fresh guid, and the on-screen
 * position goes into NodePosition keyed by node instance guid. Loading deserializes the whole
 * object, and BuildTree hands each entry together with this NodeFile to the tree's node factory.
 * Saving only appends to the instance, so each save needs a new NodeFile.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Nodes;
using static WorldBuilder.Nodes.NodeFactory;
using WorldBuilder.Plugins;
using IO = WorldBuilder.Nodes.IO;

namespace Worldbuilder.Nodes.FileIO
{
    /// <summary>
    /// One node as written to the file; both lists start empty and are filled by SaveInputs and
    /// SaveOutputs.
    /// </summary>
    [Serializable]
    public class NodeFileEntry
    {
        public Guid Identity;
        public Guid ClassGuid;
        public Guid GroupGuid;
        /// <summary>
        /// Key into StringList for the node's extra data, or NodeTree.INVALID_GUID when
        /// GetExtraData returned null.
        /// </summary>
        public Guid ExtraDataStringId;
        public string Title;
        public NodeBase.VarMode VarMode;

        public List<InputFileEntry> Inputs = new List<InputFileEntry>();
        public List<OutputFileEntry> Outputs = new List<OutputFileEntry>();
    }

    [Serializable]
    public class InputFileEntry
    {
        public Guid Identity;
        /// <summary>
        /// Taken from the input's OutputReference.
        /// </summary>
        public Guid ConnectionGuid;
        public VarType Type;
    }

    [Serializable]
    public class OutputFileEntry
    {
        public Guid Identity;
        /// <summary>
        /// Taken from the output's InputReference.
        /// </summary>
        public Guid ConnectionGuid;
        public VarType Type;
    }

    /*
     * For StringList and NodePosition, a guid from the valuetype is used as there can be multiple nodes of the same class.
     */
    [Serializable]
    public class NodeFile
    {
        public List<Comment> Comments = new List<Comment>();
        public List<NodeFileEntry> NodeFileEntries = new List<NodeFileEntry>();

        /// <summary>
        /// Each value dictionary stays null until the first value of its type is saved, so after
        /// loading a file without such values it is null as well. StringList holds both string
        /// output values and node extra data, told apart only by which guid refers to them.
        /// </summary>
        public Dictionary<Guid, string> StringList; //GUID is NodeOuputGuid
        public Dictionary<Guid, int> IntList; //GUID is NodeOuputGuid
        public Dictionary<Guid, float> FloatList; //GUID is NodeOuputGuid
        public Dictionary<Guid, Vector2> Vector2List; //GUID is NodeOuputGuid
        public Dictionary<Guid, Vector3> Vector3List; //GUID is NodeOuputGuid
        /// <summary>
        /// Also receives Color outputs, stored as Vector4.
        /// </summary>
        public Dictionary<Guid, Vector4> Vector4List; //GUID is NodeOuputGuid
        public Dictionary<Guid, bool> BoolList; //GUID is NodeOuputGuid
        public Dictionary<Guid, Guid> GameObjectReferenceList; //GUID is NodeOuputGuid, Guid is NodeInstanceGuid
        /// <summary>
        /// Unlike the value dictionaries this one is created up front, since every saved node adds
        /// a position.
        /// </summary>
        public Dictionary<Guid, Vector2> NodePosition = new Dictionary<Guid, Vector2>(); //GUID is NodeInstanceGuid

        public string SaveToJsonString(NodeTree nodeTree)
        {
            // Comments are appended, not replaced, so a NodeFile reused for a second save would
            // carry them twice.
            foreach (var comment in nodeTree.Comments)
            {
                Comments.Add(comment);
            }

            foreach (var kvp in nodeTree.NodeList)
            {
                var node = kvp.Value;

                // A node with extra data gets a new random guid for it on each save, so that id
                // changes between saves of the same tree.
                var extraData = node.GetExtraData(this);
                var extraDataStringId = NodeTree.INVALID_GUID;
                if (extraData != null)
                {
                    extraDataStringId = Guid.NewGuid();
                    if (StringList == null)
                        StringList = new Dictionary<Guid, string>();

                    StringList.Add(extraDataStringId, extraData);
                }

                var nodeFileEntry = new NodeFileEntry
                {
                    ClassGuid = node.NodeClassGuid,
                    Identity = node.NodeInstanceGuid,
                    GroupGuid = node.GroupGuid,
                    Title = node.Title,
                    VarMode = node.VariableMode,
                    ExtraDataStringId = extraDataStringId
                };

                SaveInputs(node, nodeFileEntry);
                SaveOutputs(node, nodeFileEntry);

                // A node without a NodeBox aborts the whole save with null; entries and dictionary
                // values already added stay in this instance.
                if (node.NodeBox != null)
                {
                    NodePosition.Add(node.NodeInstanceGuid, node.NodeBox.layout.position);
                }
                else
                {
                    //During removal of a plugin with custom nodes, this might occur
                    Debug.LogWarning("Encountered NodeBox == null while saving node file. Temporary wbl-file will be used.");
                    return null;
                }

                NodeFileEntries.Add(nodeFileEntry);
            }

            // Serializes this object itself, including the dictionaries just filled;
            // ReferenceLoopHandling.Ignore makes Json.NET skip a property whose value refers back
            // to an object it is already writing instead of throwing.
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }

        public static NodeFile LoadFromJsonString(string jsonString)
        {
            // Json.NET returns null when the text is the JSON literal null.
            return JsonConvert.DeserializeObject<NodeFile>(jsonString);
        }

        public void BuildTree(NodeTree nodeTree, IReferenceProvider referenceProvider)
        {
            // Comments are added before nodes and without clearing, so building into a non-empty
            // tree keeps what it already had.
            nodeTree.Comments.AddRange(Comments);

            // Invalid nodes are only collected during the loop and destroyed once every entry has
            // been created, so no node is destroyed while entries are still being processed.
            var invalidNodes = new List<NodeBase>();

            foreach (var nodeFileEntry in NodeFileEntries)
            {
                // A null result from the factory is skipped.
                var node = nodeTree.NodeFactory.CreateNode(nodeTree, referenceProvider, this, nodeFileEntry);
                if (node != null && !node.IsValid)
                {
                    invalidNodes.Add(node);
                }
            }

            //Make sure all invalid nodes are destroyed : this might occur when removing a plugin.
            foreach (var invalidNode in invalidNodes)
                invalidNode.DestroyNode();
        }

        private void SaveOutputs(NodeBase node, NodeFileEntry nodeFileEntry)
        {
            foreach (var output in node.Outputs)
            {
                var outputFileEntry = new OutputFileEntry
                {
                    Identity = output.OutputGuid,
                    ConnectionGuid = output.InputReference,
                    Type = output.Type,
                };

                // The value is stored apart from the entry, keyed by the same OutputGuid that the
                // entry's Identity holds.
                SaveOutputValue(output);

                nodeFileEntry.Outputs.Add(outputFileEntry);
            }
        }

        private void SaveOutputValue(IO.OutputBase output)
        {
            // Export outputs and bare OutputBase instances have no value to store, and types not
            // listed in the switch store nothing either. Each cast assumes the concrete class
            // matches Type, otherwise it throws InvalidCastException; a repeated OutputGuid makes
            // Dictionary.Add throw ArgumentException.
            if (output is IO.ExportOutput || output.GetType() == typeof(IO.OutputBase))
                return;

            switch (output.Type)
            {
                case VarType.Bool:
                    if (BoolList == null)
                        BoolList = new Dictionary<Guid, bool>();

                    BoolList.Add(output.OutputGuid, ((IO.BoolOutput)output).BoolValue);
                    break;
                case VarType.Int:
                    if (IntList == null)
                        IntList = new Dictionary<Guid, int>();

                    IntList.Add(output.OutputGuid, ((IO.IntOutput)output).IntValue);
                    break;
                case VarType.Float:
                    if (FloatList == null)
                        FloatList = new Dictionary<Guid, float>();

                    FloatList.Add(output.OutputGuid, ((IO.FloatOutput)output).FloatValue);
                    break;
                case VarType.Vector2:
                    if (Vector2List == null)
                        Vector2List = new Dictionary<Guid, Vector2>();

                    Vector2List.Add(output.OutputGuid, ((IO.Vector2Output)output).Vector2Value);
                    break;
                case VarType.Vector3:
                    if (Vector3List == null)
                        Vector3List = new Dictionary<Guid, Vector3>();

                    Vector3List.Add(output.OutputGuid, ((IO.Vector3Output)output).Vector3Value);
                    break;
                case VarType.Vector4:
                    if (Vector4List == null)
                        Vector4List = new Dictionary<Guid, Vector4>();

                    Vector4List.Add(output.OutputGuid, ((IO.Vector4Output)output).Vector4Value);
                    break;
                // Color shares Vector4List with Vector4 through Unity's implicit Color-to-Vector4
                // conversion, so the dictionary alone does not tell them apart; the entry's Type
                // does.
                case VarType.Color:
                    if (Vector4List == null)
                        Vector4List = new Dictionary<Guid, Vector4>();

                    Vector4List.Add(output.OutputGuid, ((IO.ColorOutput)output).ColorValue);
                    break;
                case VarType.String:
                    if (StringList == null)
                        StringList = new Dictionary<Guid, string>();

                    StringList.Add(output.OutputGuid, ((IO.StringOutput)output).StringValue);
                    break;
                case VarType.GameObject:
                    if (GameObjectReferenceList == null)
                        GameObjectReferenceList = new Dictionary<Guid, Guid>();

                    GameObjectReferenceList.Add(output.OutputGuid, ((IO.GameObjectOutput)output).GameObjectValue);
                    break;
            }
        }

        /// <summary>
        /// Inputs store no value here, only their own guid, the guid of the output they reference
        /// and their type.
        /// </summary>
        private static void SaveInputs(NodeBase node, NodeFileEntry nodeFileEntry)
        {
            foreach (var input in node.Inputs)
            {
                var inputFileEntry = new InputFileEntry
                {
                    Identity = input.InputGuid,
                    ConnectionGuid = input.OutputReference,
                    Type = input.Type,
                };

                nodeFileEntry.Inputs.Add(inputFileEntry);
            }
        }
    }
}
