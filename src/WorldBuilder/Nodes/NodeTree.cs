/*
 * Holds a node graph: nodes keyed by instance id, free-standing comments, global variables, and
 * flat lookup tables of every input and output. CompileIO rebuilds the flat tables from each node.
 * The id-based FindInput, FindOutput and IsConnectionLooping therefore see only connectors that
 * existed at the last CompileIO call, while the VisualElement and position searches ask the nodes
 * directly. It also maps variable types to connector colors, serializes itself through NodeFile,
 * and carries the reference provider that nodes use to reach the rig.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Graphview;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace WorldBuilder.Nodes
{
    public class NodeTree
    {
        /// <summary>
        /// Sentinel stored in a connector's reference to mean it has no connection, as
        /// IsConnectionLooping checks.
        /// </summary>
        public static Guid INVALID_GUID = new Guid(INVALID_GUID_STRING);
        public const string INVALID_GUID_STRING = "00000000-0000-0000-0000-000000000000";
        public const string CLASS_CONNECTOR_SYMBOL_GENERAL = "connector_symbol_filled_circle";
        
        public List<Comment> Comments { get { return m_Comments; } }
        public Dictionary<Guid, NodeBase> NodeList { get { return m_NodeList; } }
        public Dictionary<Guid, InputBase> Inputs { get { return m_Inputs; } }
        public Dictionary<Guid, OutputBase> Outputs { get { return m_Outputs; } }
        public NodeFactory NodeFactory { get { return m_NodeFactory; } }
        public Dictionary<Guid, VariableEntry> GlobalVariables { get { return m_GlobalVariables; } }
        public LogicRunner LogicRunner { get; set; }
        public Guid CurrentGroupGuid { get; set; }
        public IReferenceProvider ReferenceProvider { get { return m_ReferenceProvider; } }

        private List<Comment> m_Comments = new List<Comment>();
        private Dictionary<Guid, NodeBase> m_NodeList = new Dictionary<Guid, NodeBase>();
        private Dictionary<Guid, InputBase> m_Inputs = new Dictionary<Guid, InputBase>();
        private Dictionary<Guid, OutputBase> m_Outputs = new Dictionary<Guid, OutputBase>();
        private Dictionary<Guid, VariableEntry> m_GlobalVariables = new Dictionary<Guid, VariableEntry>();

        private IReferenceProvider m_ReferenceProvider;
        private NodeFactory m_NodeFactory;

        public NodeTree(IReferenceProvider refProvider, NodeFactory nodeFactory)
        {
            m_ReferenceProvider = refProvider;
            m_NodeFactory = nodeFactory;
        }

        
        public string ConvertTreeToJsonString(bool ignoreVisual = false)
        {
            Worldbuilder.Nodes.FileIO.NodeFile save = new Worldbuilder.Nodes.FileIO.NodeFile();
            return save.SaveToJsonString(this);
        }

        /// <summary>
        /// Concatenates each node's references, skipping nodes that return null; an id used by
        /// several nodes appears once per node.
        /// </summary>
        public virtual List<Guid> GetAssetReferences()
        {
            List<Guid> assetRefs = new List<Guid>();
            foreach (KeyValuePair<Guid, NodeBase> pair in NodeList)
            {
                List<Guid> references = pair.Value.GetAssetReferences();
                if (references != null)
                    assetRefs.AddRange(references);
            }
            return assetRefs;
        }

        /// <summary>
        /// Both tables are cleared first so connectors of removed nodes disappear; until this runs
        /// again, connectors of newly added nodes cannot be found by id.
        /// </summary>
        public void CompileIO()
        {
            m_Inputs.Clear();
            m_Outputs.Clear();
            foreach (KeyValuePair<Guid, NodeBase> pair in m_NodeList)
            {
                pair.Value.CompileIO(m_Inputs, m_Outputs);
            }
        }

        /// <summary>
        /// Most types take their color from a named style class through UIStyleColorProvider. The
        /// three vector types share magenta, both image types are black, and Flow and any unlisted
        /// type fall to white.
        /// </summary>
        public static Color VarTypeColor(NodeFactory.VarType type)
        {
            switch (type)
            {
                case NodeFactory.VarType.String:
                    return UIStyleColorProvider.Instance.GetColorFromStyleClass("--string-color");
                case NodeFactory.VarType.Bool:
                    return UIStyleColorProvider.Instance.GetColorFromStyleClass("--bool-color");
                case NodeFactory.VarType.Vector2:
                case NodeFactory.VarType.Vector3:
                case NodeFactory.VarType.Vector4:
                    return Color.magenta;
                case NodeFactory.VarType.Float:
                    return UIStyleColorProvider.Instance.GetColorFromStyleClass("--float-color");
                case NodeFactory.VarType.Int:
                    return UIStyleColorProvider.Instance.GetColorFromStyleClass("--int-color");
                case NodeFactory.VarType.GameObject:
                    return UIStyleColorProvider.Instance.GetColorFromStyleClass("--object-color");
                case NodeFactory.VarType.Model:
                    return Color.cyan;
                case NodeFactory.VarType.Image2D:
                case NodeFactory.VarType.Image360:
                    return Color.black;
                case NodeFactory.VarType.TaskDescription:
                    return Color.gray;
                case NodeFactory.VarType.Flow:
                default:
                    return Color.white;
            }
        }

        /// <summary>
        /// Asks each node in turn and returns the first connector a node reports for the element,
        /// or null when none does.
        /// </summary>
        public InputBase FindInput(VisualElement ve)
        {
            foreach (KeyValuePair<Guid, NodeBase> pair in m_NodeList)
            {
                InputBase input = pair.Value.FindInput(ve);
                if (input != null)
                    return input;
            }
            return null;
        }

        /// <summary>
        /// Same walk as the element search, matching a world-space position instead.
        /// </summary>
        public InputBase FindInput(Vector2 positionInWorldSpace)
        {
            foreach (KeyValuePair<Guid, NodeBase> pair in m_NodeList)
            {
                InputBase input = pair.Value.FindInput(positionInWorldSpace);
                if (input != null)
                    return input;
            }
            return null;
        }
        
        public OutputBase FindOutput(VisualElement ve)
        {
            foreach (KeyValuePair<Guid, NodeBase> pair in m_NodeList)
            {
                OutputBase output = pair.Value.FindOutput(ve);
                if (output != null)
                    return output;
            }
            return null;
        }

        public OutputBase FindOutput(Vector2 positionInWorldSpace)
        {
            foreach (KeyValuePair<Guid, NodeBase> pair in m_NodeList)
            {
                OutputBase output = pair.Value.FindOutput(positionInWorldSpace);
                if (output != null)
                    return output;
            }
            return null;
        }

        /// <summary>
        /// Reads only the table CompileIO filled, returning null for an unknown id rather than
        /// throwing.
        /// </summary>
        public InputBase FindInput(Guid inputId)
        {
            InputBase input;
            if (m_Inputs.TryGetValue(inputId, out input))
            {
                return input;
            }

            return null;
        }

        public OutputBase FindOutput(Guid outputGuid)
        {
            OutputBase output;

            if (m_Outputs.TryGetValue(outputGuid, out output))
            {
                return output;
            }

            return null;
        }

        public NodeBase FindNode(Guid nodeGuid)
        {
            NodeBase node;
            if (m_NodeList.TryGetValue(nodeGuid, out node))
            {
                return node;
            }

            return null;
        }

        /// <summary>
        /// A null node is ignored, but a node whose instance id is already present makes
        /// Dictionary.Add throw.
        /// </summary>
        public void AddNode(NodeBase node)
        {
            if (node != null)
                m_NodeList.Add(node.NodeInstanceGuid, node);
        }

        public void AddComment(Comment comment)
        {
            if (comment != null)
            {
                m_Comments.Add(comment);
            }
        }

        /// <summary>
        /// Follows flow connections depth first from output to see whether they lead back to the
        /// node firstNodeGuid; unconnected or non-flow outputs end a branch with false. Example:
        /// node A's flow output feeds node B, so B's outputs are checked. If B's flow output feeds
        /// A, the recursive call reaches A's outputs, whose OwnerGuid is A's id, and true is
        /// returned.
        /// </summary>
        public bool IsConnectionLooping(Guid firstNodeGuid, OutputBase output)
        {
            if (output.InputReference == INVALID_GUID || output.Type != NodeFactory.VarType.Flow)
                return false;
            InputBase input = FindInput(output.InputReference);
            foreach (OutputBase childOutput in FindNode(input.OwnerGuid).Outputs)
            {
                if (childOutput.OwnerGuid == firstNodeGuid)
                {
                    return true;
                }
                else if (IsConnectionLooping(firstNodeGuid, childOutput))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Global variable whose type is fixed to the runtime type of its first value, so the
        /// constructor needs a non-null value.
        /// </summary>
        public class VariableEntry
        {
            /// <summary>
            /// Called only when SetValue stores a value different from the current one.
            /// </summary>
            public Action<VariableEntry> onValueChanged;
            public Type varType;

            object value = null;

            public VariableEntry(object initialValue)
            {
                varType = initialValue.GetType();
                value = initialValue;
            }

            public T GetValueOrDefault<T>(T defaultValue)
            {
                // The type must match exactly, with no conversion: an entry made from int 5
                // returns the given default for GetValueOrDefault<float>(1f), that is 1f.
                if (typeof(T) != varType)
                {
                    return defaultValue;
                }

                return (T)value;
            }

            public void SetValue<T>(T newValue)
            {
                // A value of another type is dropped silently and no listener is told.
                if (typeof(T) != varType)
                {
                    return;
                }

                // Equal values are skipped, so setting 3 on an entry holding 3 fires no change
                // event.
                if (!value.Equals(newValue))
                {
                    value = newValue;
                    onValueChanged?.Invoke(this);
                }
            }
        }
    }
}
