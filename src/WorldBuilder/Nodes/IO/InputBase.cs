/*
 * Represents one input connector on a node; it links to at most one output, identified by Guid.
 * The typed getters find that output in the node tree and convert from whatever output kind is
 * attached. When not connected they return defaults: false, 0, "", zero vectors, white, the
 * invalid Guid or null. TryConnectTo checks for self-connection and type compatibility, and for
 * Exec inputs also checks for flow loops, before it links both sides. Every change to
 * OutputReference raises OnOutputRefChanged, which the visual uses to switch between the open and
 * filled symbol.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;
using Worldbuilder.Nodes.Manipulators;

namespace WorldBuilder.Nodes.IO
{
    public class InputBase
    {
        public const string CLASS_INPUTCONNECTOR = "inputconnector";
        public const string CLASS_INPUTCONNECTOR_LABEL = "inputconnector_label";
        public const string CLASS_INPUTCONNECTOR_SYMBOL = CLASS_INPUTCONNECTOR + "_symbol";

        protected Color m_SymbolColor;
        protected string m_SymbolClass;
        protected VisualElement m_InputVisual;
        protected Label m_Label;

        protected NodeTree m_NodeTree;

        /// <summary>
        /// Guid of the connected output, or NodeTree.INVALID_GUID when nothing is connected. It is
        /// changed only through the OutputReference property so that listeners are notified.
        /// </summary>
        Guid m_OutputReference;

        protected string m_DisplayName;

        public VisualElement ConnectorSymbol { get; protected set; }

        /// <summary>
        /// Receives the new output Guid each time the reference actually changes.
        /// CreateConnectorSymbol subscribes the symbol restyling here.
        /// </summary>
        public Action<Guid> OnOutputRefChanged { get; set; }
        /// <summary>
        /// For Exec inputs this is bound to the owner node's Run in the constructor.
        /// ExcuteRunAction looks the owner up instead when it is null.
        /// </summary>
        public Action RunAction { get; set; }

        public virtual string DisplayName
        {
            get => m_DisplayName;
            // Also updates the label text, but only after InsertVisual has created the label.
            set
            {
                m_DisplayName = value;
                if (m_Label != null) 
                {
                    m_Label.text = m_DisplayName;
                }
            }
        }

        public Guid OwnerGuid { get; protected set; }
        public Guid InputGuid { get; protected set; }

        public Guid OutputReference 
        { 
            get => m_OutputReference;
            set
            {
                // Setting the same value again raises no event.
                if (value != m_OutputReference)
                {
                    m_OutputReference = value;
                    OnOutputRefChanged?.Invoke(value);
                }
            }
        }
        public NodeFactory.VarType Type { get; protected set; }

        /// <summary>
        /// Extra output types accepted besides Type. Null means only an exact type match connects.
        /// </summary>
        public virtual List<NodeFactory.VarType> CompatibleTypes { get; set; }

        public InputBase(NodeTree NodeTree, System.Guid OwnerId, System.Guid Identity, string DisplayName, NodeFactory.VarType type, string symbol = "connector_symbol_filled_circle")
        {
            OwnerGuid = OwnerId;
            InputGuid = Identity;
            // No listener is attached yet, so this initial assignment never restyles anything.
            OutputReference = NodeTree.INVALID_GUID;
            Type = type;
            m_NodeTree = NodeTree;
            m_DisplayName = DisplayName;
            m_SymbolColor = NodeTree.VarTypeColor(type);
            m_SymbolClass = symbol;
            // Exec inputs bind RunAction only if the owner node is already in the tree at
            // construction time; otherwise ExcuteRunAction resolves it later.
            if (type == NodeFactory.VarType.Exec)
            {
                var owner = NodeTree.FindNode(OwnerId);
                if (owner != null)
                {
                    RunAction = owner.Run;
                }
            }
        }

        /// <summary>
        /// A connection counts as valid only when a reference is set and the referenced output can
        /// still be found in the tree. A deleted source output therefore reads as disconnected.
        /// </summary>
        public bool HasValidConnection()
        {
            if (OutputReference == NodeTree.INVALID_GUID)
                return false;

            if (m_NodeTree.FindOutput(OutputReference) != null)
                return true;

            return false;
        }

        /// <summary>
        /// The conversion depends on this input's own Type. For a Bool input, a BoolOutput gives
        /// its value, and a Float or Int output gives true when non-zero. Any other output falls to
        /// GetFloat() != 0. GetFloat only converts for Float and Int input types, so for a Bool
        /// input it returns 0, which yields false.
        /// </summary>
        public virtual bool GetBool()
        {
            if (!HasValidConnection())
            {
                return false;
            }
            
            switch (Type)
            {
                case NodeFactory.VarType.Bool:
                    if (HasValidConnection())
                    {
                        OutputBase output = m_NodeTree.FindOutput(OutputReference);
                        if (output != null && output is BoolOutput boolOutput)
                        {
                            return boolOutput.BoolValue;
                        }
                        if (output is FloatOutput floatOutput)
                        {
                            return floatOutput.FloatValue != 0;
                        }
                        if (output is IntOutput intOutputValue)
                        {
                            return intOutputValue.IntValue != 0;
                        }
                    }
                    return GetFloat() != 0;
                // An Int input is true only for a non-zero IntOutput. All other input types return
                // false.
                case NodeFactory.VarType.Int:
                    if (HasValidConnection())
                    {
                        OutputBase output = m_NodeTree.FindOutput(OutputReference);
                        if (output != null && output is IntOutput intOutput)
                        {
                            return intOutput.IntValue != 0;
                        }
                    }
                    break;
            }
            
            return false;
        }

        /// <summary>
        /// Converts only when this input's Type is Float or Int. Vector outputs contribute their x
        /// component; for example, a Vector3Output of (2, 5, 7) reads as 2.
        /// </summary>
        public virtual float GetFloat()
        {
            if (!HasValidConnection())
            {
                return 0;
            }
            OutputBase output = m_NodeTree.FindOutput(OutputReference);
            if (output == null)
            {
                return 0;
            }
            switch (Type)
            {
                case NodeFactory.VarType.Float:
                case NodeFactory.VarType.Int:
                    if (output != null)
                    {
                        if (output is FloatOutput floatOutput)
                        {
                            return floatOutput.FloatValue;
                        }
                        if (output is IntOutput intOutput)
                        {
                            return intOutput.IntValue;
                        }
                        if (output is Vector2Output vec2Output)
                        {
                            return vec2Output.Vector2Value.x;
                        }
                        if (output is Vector3Output vec3Output)
                        {
                            return vec3Output.Vector3Value.x;
                        }
                        if (output is Vector4Output vec4Output)
                        {
                            return vec4Output.Vector4Value.x;
                        }
                    }
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Uses the same cases as GetFloat. The int casts truncate toward zero, so 2.9 becomes 2
        /// and -2.9 becomes -2.
        /// </summary>
        public virtual int GetInt()
        {
            if (!HasValidConnection())
            {
                return 0;
            }

            OutputBase output = m_NodeTree.FindOutput(OutputReference);
                switch (Type)
            {
                case NodeFactory.VarType.Float:
                case NodeFactory.VarType.Int:
                    if (output != null)
                    {
                        if (output is FloatOutput floatOutput)
                        {
                            return (int)floatOutput.FloatValue;
                        }
                        if (output is IntOutput intOutput)
                        {
                            return intOutput.IntValue;
                        }
                        if (output is Vector2Output vec2Output)
                        {
                            return (int)vec2Output.Vector2Value.x;
                        }
                        if (output is Vector3Output vec3Output)
                        {
                            return (int)vec3Output.Vector3Value.x;
                        }
                        if (output is Vector4Output vec4Output)
                        {
                            return (int)vec4Output.Vector4Value.x;
                        }
                    }
                    break;
            }
            return 0;
        }

        /// <summary>
        /// IntOutput, FloatOutput and GameObjectOutput derive from StringOutput, so they are tested
        /// before the StringOutput case. Otherwise they would return their raw text instead of
        /// their typed value.
        /// </summary>
        public virtual string GetString()
        {
            if (!HasValidConnection())
            {
                return "";
            }
            OutputBase output = m_NodeTree.FindOutput(OutputReference);
            if (output != null)
            {
                if (output is IntOutput intOutput)
                {
                    return intOutput.IntValue.ToString();
                }
                if (output is BoolOutput boolOutput)
                {
                    // bool.ToString yields "True" or "False".
                    return boolOutput.BoolValue.ToString();
                }
                if (output is FloatOutput floatOutput)
                {
                    return floatOutput.FloatValue.ToString();
                }            
                if (output is Vector2Output vec2Output)
                {
                    return vec2Output.Vector2Value.ToString();
                }
                if (output is Vector3Output vec3Output)
                {
                    return vec3Output.Vector3Value.ToString();
                }
                if (output is Vector4Output vec4Output)
                {
                    return vec4Output.Vector4Value.ToString();
                }
                if (output is GameObjectOutput gameObjectOutput)
                {
                    // Resolves the Guid through ObjectManager and returns the name of the object
                    // found.
                    return ObjectManager.Instance.GetObjectIdentifierData(gameObjectOutput.GameObjectValue).gameObject.name;
                }
                if (output is StringOutput stringOutput)
                {
                    return stringOutput.StringValue;
                }
            } 
            return "";
        }

        /// <summary>
        /// Vector3 and Vector4 values convert implicitly to Vector2 by keeping x and y. Other
        /// output kinds give zero.
        /// </summary>
        public virtual Vector2 GetVector2()
        {
            if (!HasValidConnection())
            {
                return Vector2.zero;
            }

            OutputBase output = m_NodeTree.FindOutput(OutputReference);
            if (output == null)
            {
                return Vector2.zero;
            }
            if (output is Vector2Output vec2Output)
            {
                return vec2Output.Vector2Value;
            }
            if (output is Vector3Output vec3Output)
            {
                return vec3Output.Vector3Value;
            }
            if (output is Vector4Output vec4Output)
            {
                return vec4Output.Vector4Value;
            }
            return Vector2.zero;
        }

        public virtual Vector3 GetVector3()
        {
            if (!HasValidConnection())
            {
                return Vector3.zero;
            }

            OutputBase output = m_NodeTree.FindOutput(OutputReference);
            if (output == null)
            {
                return Vector3.zero;
            }
            // A Vector2Output is not among these cases, so it yields Vector3.zero.
            if (output is Vector3Output vec3Output)
            {
                return vec3Output.Vector3Value;
            }
            if (output is Vector4Output vec4Output)
            {
                return vec4Output.Vector4Value;
            }
            if (output is ColorOutput colorOutput)
            {
                Color color = colorOutput.ColorValue;
                // Color maps r, g, b onto x, y, z and drops alpha.
                return new Vector3(color.r, color.g, color.b);
            }
            return Vector3.zero;
        }

        public virtual Vector4 GetVector4()
        {
            if (!HasValidConnection())
            {
                return Vector4.zero;
            }

            OutputBase output = m_NodeTree.FindOutput(OutputReference);
            if (output == null)
            {
                return Vector4.zero;
            }
            if (output is Vector4Output vec4Output)
            {
                return vec4Output.Vector4Value;
            }
            if (output is ColorOutput colorOutput)
            {
                Color color = colorOutput.ColorValue;
                return new Vector4(color.r, color.g, color.b, color.a);
            }
            return Vector4.zero;
        }

        public virtual Guid GetGameObjectId()
        {
            if (!HasValidConnection())
            {
                return NodeTree.INVALID_GUID;
            }

            OutputBase output = m_NodeTree.FindOutput(OutputReference);
            if (output != null)
            {
                if (output is GameObjectOutput gameObjectOutput)
                {
                    return gameObjectOutput.GameObjectValue; 
                }
            }
            return NodeTree.INVALID_GUID;
        }

        /// <summary>
        /// Unconnected or unsupported sources give white. Vector components are read as 0..1
        /// channels; for example, a Vector3 of (1, 0.5, 0) becomes bytes (255, 127, 0) with alpha
        /// 255.
        /// </summary>
        public virtual Color GetColor()
        {
            if (!HasValidConnection())
            {
                return Color.white;
            }

            OutputBase output = m_NodeTree.FindOutput(OutputReference);
            if (output != null)
            {
                if (output is ColorOutput colorOutput)
                {
                    return colorOutput.ColorValue;
                }
                if (output is Vector4Output vec4Output)
                {
                    Vector4 value = vec4Output.Vector4Value;
                    return new Color32(ScaleToByte(value.x), ScaleToByte(value.y), ScaleToByte(value.z), ScaleToByte(value.w));
                }
                if (output is Vector3Output vec3Output)
                {
                    Vector3 value = vec3Output.Vector3Value;
                    return new Color32(ScaleToByte(value.x), ScaleToByte(value.y), ScaleToByte(value.z), 255);
                }
            }
            return Color.white;
        }

        /// <summary>
        /// The cast truncates, so 1 gives 255 and 0.5 gives 127 (from 127.5). The mapping is meant
        /// for values from 0 to 1.
        /// </summary>
        byte ScaleToByte(float colorValue)
        {
            return (byte)(colorValue * 255);
        }

        /// <summary>
        /// Only a TaskDescriptionOutput yields a description; otherwise this returns null.
        /// </summary>
        public virtual TaskNode.TaskDescription GetTaskDescription()
        {
            if (!HasValidConnection())
            {
                return null;
            }

            OutputBase output = m_NodeTree.FindOutput(OutputReference);
            if (output != null)
            {
                if (output is TaskDescriptionOutput taskDescriptionOuput)
                {
                    return taskDescriptionOuput.TaskDescriptionValue;
                }
            }
            return null;
        }

        /// <summary>
        /// Links both sides: the output stores this input's Guid, and this input stores the
        /// output's Guid. Connections between connectors of the same node are rejected, and so are
        /// connections where IsCompatible fails.
        /// </summary>
        public bool TryConnectTo(OutputBase output, bool testLoop = true)
        {
            if (output.OwnerGuid == OwnerGuid)
            {
                Debug.Log("trying to connect to yourself is not allowed");
                return false;
            }

            if (!IsCompatible(output))
            {
                Debug.Log($"trying to connect output type {output.Type} to input type {Type} is not allowed");
                return false;
            }

            // For Exec links, both references are set before the loop test because
            // IsConnectionLooping inspects the tree as if the link existed. If a loop is found,
            // both previous references are restored and false is returned. Passing testLoop as
            // false skips this check.
            if (Type == NodeFactory.VarType.Exec) 
            {
                Guid oldOutputReference = output.InputReference;
                Guid oldInputReference = this.OutputReference;
                output.InputReference = this.InputGuid;
                this.OutputReference = output.OutputGuid;

                if(testLoop && m_NodeTree.IsConnectionLooping(output.OwnerGuid, output))
                {
                    Debug.LogWarning("looping flow is invalid!");
                    output.InputReference = oldOutputReference;
                    this.OutputReference = oldInputReference;
                    return false;
                }
            }
            else
            {
                output.InputReference = this.InputGuid;
                this.OutputReference = output.OutputGuid;
            }

            return true;
        }

        /// <summary>
        /// An exact type match wins first. After that, only types listed in CompatibleTypes are
        /// accepted.
        /// </summary>
        protected bool IsCompatible(OutputBase output)
        {
            if (Type == output.Type)
                return true;

            if (CompatibleTypes == null)
                return false;

            foreach(NodeFactory.VarType type in CompatibleTypes)
            {
                if (type.Equals(output.Type))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the output side first while the reference can still find it, then clears this
        /// side. That raises OnOutputRefChanged, so the symbol switches back to the open circle.
        /// </summary>
        public void ResetOutput()
        {
            OutputBase output = m_NodeTree.FindOutput(OutputReference);
            if (output != null)
            {
                output.InputReference = NodeTree.INVALID_GUID;
            }
            OutputReference = NodeTree.INVALID_GUID;
        }

        /// <summary>
        /// Uses the bound RunAction when present; otherwise it runs the owner node found by
        /// OwnerGuid, if one exists.
        /// </summary>
        public void ExcuteRunAction()
        {
            if (RunAction == null) 
            {
                NodeBase ownerNode = m_NodeTree.FindNode(OwnerGuid);
                if (ownerNode != null)
                {
                    ownerNode.Run();
                }
            }
            else
            {
                RunAction.Invoke();
            }
        }

        public virtual void InsertVisual(NodeTreeVisualizer visualizer, VisualElement inputBox)
        {
            AddInputConnector(visualizer, m_SymbolClass);
            inputBox.Add(m_InputVisual);
        }

        /// <summary>
        /// The label is created before CreateConnectorSymbol because OnConnectionChanged styles
        /// m_Label. The symbol is added to the visual ahead of the label, so it appears first.
        /// </summary>
        protected void AddInputConnector(NodeTreeVisualizer visualizer, string symbolClassName)
        {
            m_InputVisual = new VisualElement();
            m_InputVisual.AddToClassList(CLASS_INPUTCONNECTOR);

            m_Label = new Label();
            m_Label.AddToClassList(CLASS_INPUTCONNECTOR_LABEL);
            m_Label.text = m_DisplayName;

            CreateConnectorSymbol(visualizer, symbolClassName);

            m_InputVisual.Add(m_Label);
        }

        protected void CreateConnectorSymbol(NodeTreeVisualizer nodeTreeVisualizer, string symbolClassName)
        {
            ConnectorSymbol = new VisualElement();
            ConnectorSymbol.AddManipulator(new ManipulateConnection(nodeTreeVisualizer, nodeTreeVisualizer.Zoomer));

            ConnectorSymbol.AddToClassList(CLASS_INPUTCONNECTOR_SYMBOL);

            // Flow symbols keep their fixed class. All other symbols are styled from the current
            // connection at once and then restyled on every reference change.
            if (symbolClassName == "connector_symbol_flow")
            {
                ConnectorSymbol.AddToClassList(symbolClassName);
            }
            else
            {
                OnConnectionChanged(OutputReference);
                OnOutputRefChanged += OnConnectionChanged;
            }

            ConnectorSymbol.style.unityBackgroundImageTintColor = m_SymbolColor;

            m_InputVisual.Add(ConnectorSymbol);

            // Ctrl-click disconnects this input. Shift-click selects the node that owns the
            // connected output and focuses the view on it.
            ConnectorSymbol.RegisterCallback<MouseDownEvent>(evt =>
            {
                if (evt.ctrlKey)
                {
                    nodeTreeVisualizer.DisconnectInput(this);
                }
                else if (evt.shiftKey)
                {
                    if (OutputReference != NodeTree.INVALID_GUID)
                    {
                        OutputBase output = nodeTreeVisualizer.NodeTree.FindOutput(OutputReference);
                        NodeBase ownerNode = nodeTreeVisualizer.NodeTree.FindNode(output.OwnerGuid);
                        if (ownerNode != null)
                        {
                            nodeTreeVisualizer.DeselectAll();
                            ownerNode.Select(true);
                            nodeTreeVisualizer.FocusOnPosition(ownerNode.NodeBox.layout.position);
                        }
                    }
                }
            });
        }


        /// <summary>
        /// With no connection the symbol is an open circle and the label uses normal weight. With a
        /// connection it is a filled circle and the label is italic.
        /// </summary>
        private void OnConnectionChanged(Guid guid)
        {
            if (guid == NodeTree.INVALID_GUID)
            {
                ConnectorSymbol.RemoveFromClassList("connector_symbol_filled_circle");
                ConnectorSymbol.AddToClassList("connector_symbol_circle");
                m_Label.style.unityFontStyleAndWeight = FontStyle.Normal;
            }
            else
            {
                ConnectorSymbol.RemoveFromClassList("connector_symbol_circle");
                ConnectorSymbol.AddToClassList("connector_symbol_filled_circle");
                m_Label.style.unityFontStyleAndWeight = FontStyle.Italic;
            }
        }
    }
}
