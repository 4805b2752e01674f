/*
 * Abstract base for nodes in a node graph: it holds a node's input and output connectors, builds
 * the node's UI Toolkit visual, handles selection and in-place title editing, and hands flow
 * execution on to connected nodes. The file-loading constructor rebuilds connectors from a
 * NodeFileEntry, then calls the MakeIO hook for derived classes. A connection is stored as a guid
 * on both ends (an input's OutputReference and an output's InputReference) and is resolved through
 * the NodeTree lookups, which CompileIO helps fill. InsertVisual must run before Select,
 * ShowEditTitle or the position lookups, since they use the elements it creates. DestroyNode
 * clears both ends of each connection before removing the node from NodeTree.NodeList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes;
using Worldbuilder.Nodes.FileIO;
using Worldbuilder.Nodes.Manipulators;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public abstract class NodeBase : INodeBase
    {
        public const string SYMBOL_FLOW = "connector_symbol_flow";
        public const string SYMBOL_CIRCLE = "connector_symbol_circle";
        public const string SYMBOL_CIRCLE_FILLED = "connector_symbol_filled_circle";
        public const string CLASS_NODE = "node";
        public const string CLASS_TITLE = "node-title-text-field";
        public const string TITLE_NAME = "Title";
        public const string TITLE_TEXT = "Titletext";
        public const string CLASS_CONTENT_BOX = "contentbox";
        public const string CLASS_INPUTS = "inputs";
        public const string CLASS_CENTER = "center";
        public const string CLASS_OUTPUTS = "outputs";
        public const string CLASS_INPUTCONNECTOR = "inputconnector";
        public const string CLASS_INPUTCONNECTOR_LABEL = "inputconnector_label";
        public const string CLASS_INPUTCONNECTOR_SYMBOL = "inputconnector_symbol";
        public const string CLASS_NODE_SELECTED = "node_selected";
        /// <summary>
        /// Same sentinel as NodeTree.INVALID_GUID; this class uses it to mean "no connection" on a
        /// connector and "no group" in GroupGuid.
        /// </summary>
        public static Guid INVALID_GUID => NodeTree.INVALID_GUID;

        public Guid GroupGuid { get; set; } = NodeTree.INVALID_GUID;
        public Guid NodeInstanceGuid { get; protected set; } 
        public string Description => m_Description;
        public List<InputBase> Inputs { get; protected set; }

        public List<OutputBase> Outputs { get; protected set; }
        public bool IsValid => m_IsValid;
        public VarMode VariableMode { get; set; } = VarMode.notAVariable;
        public bool IsSetter => VariableMode.HasFlag(VarMode.setter);
        public bool IsGetter => VariableMode.HasFlag(VarMode.getter);
        public bool IsEditable => VariableMode.HasFlag(VarMode.editable);
        public NodeTree NodeTree => m_NodeTree;

        /// <summary>
        /// The setter goes through Select, so the selected CSS class and m_Selected change
        /// together.
        /// </summary>
        public bool IsSelected { get => m_Selected; set => Select(value); }

        public abstract Guid NodeClassGuid { get; }
        public abstract string NodeClassName { get; }
        public bool CanEditTitle { get; protected set; }

        protected string m_Description;
        protected bool m_Selected = false;
        private NodeTree m_NodeTree;
        protected NodeTreeVisualizer m_NodeTreeVisualizer;
        protected VisualElement m_NodeBox;
        protected TextField m_TitleTextField;
        protected VisualElement m_ContentBox;
        protected VisualElement m_InputBox;
        protected VisualElement m_OutputBox;
        protected VisualElement m_TitleInputField;
        protected bool m_IsValid = true;
        protected string m_Title;

        public VisualElement NodeBox => m_NodeBox;

        public string Title
        {
            get => m_Title;
            // Before InsertVisual has run, only the string is stored; InsertVisual later copies it
            // into the text field's value and label.
            set
            {
                m_Title = value;
                if(m_TitleTextField != null)
                {
                    m_TitleTextField.label = value;
                }
            }
        }

        /// <summary>
        /// HasFlag is true only when every bit of its argument is set. exportInput and exportOutput
        /// both contain the setter and getter bits, so IsSetter and IsGetter are true for them.
        /// literal is editable plus getter, so IsEditable and IsGetter are true and IsSetter is
        /// false. Bit 0 is not used.
        /// </summary>
        [Flags]
        public enum VarMode
        {
            notAVariable = 0,
            editable = 1 << 1,
            setter = 1 << 2,
            getter = 1 << 3,
            exportInput = (1 << 2) | (1 << 3) | (1 << 4),
            exportOutput = (1 << 2) | (1 << 3) | (1 << 5),
            literal = (1 << 1) | (1 << 3)
        }

        /// <summary>
        /// Creates a node with no connectors. NodeClassName is abstract and is read here, so the
        /// derived override runs before the derived constructor body and must not depend on fields
        /// that body sets.
        /// </summary>
        public NodeBase(NodeTree nodeTree, Guid nodeInstanceGuid)
        {
            m_NodeTree = nodeTree;
            NodeInstanceGuid = nodeInstanceGuid;
            Inputs = new List<InputBase>();
            Outputs = new List<OutputBase>();
            Title = NodeClassName;
            GroupGuid = NodeTree.INVALID_GUID;
        }

        /// <summary>
        /// Rebuilds connectors from the declared types, one per entry and in that order. It takes
        /// identities and connection guids from nodeFileEntry only when the entry is present and
        /// its counts agree with the declared types.
        /// </summary>
        public NodeBase(NodeTree nodeTree, Guid nodeInstanceGuid, NodeFileEntry nodeFileEntry, List<NodeFactory.VarType> inputTypes, List<NodeFactory.VarType> outputTypes)
        {
            m_NodeTree = nodeTree;
            NodeInstanceGuid = nodeInstanceGuid;
            Inputs = new List<InputBase>();
            Outputs = new List<OutputBase>();
            Title = NodeClassName;
            GroupGuid = NodeTree.INVALID_GUID;

            //Make new Guids
            bool isInvalid = nodeFileEntry == null || (inputTypes.Count > 0 && nodeFileEntry.Inputs.Count != inputTypes.Count)
                || (outputTypes.Count > 0 && nodeFileEntry.Outputs.Count != outputTypes.Count);
            // isInvalid compares counts only for a side that declares at least one type. For
            // example, with two input types and a saved entry holding three inputs, every input
            // and output gets a fresh Guid and no connection. With zero input types, the saved
            // input count is not checked.
            for (int i = 0; i < inputTypes.Count; ++i)
            {
                // Inputs get an empty label; Flow inputs use the flow symbol and every other type
                // uses the circle symbol.
                var input = new InputBase(NodeTree, NodeInstanceGuid, 
                    isInvalid ? Guid.NewGuid() : nodeFileEntry.Inputs[i].Identity, "",
                    inputTypes[i], 
                    inputTypes[i] == NodeFactory.VarType.Flow ? NodeBase.SYMBOL_FLOW : NodeBase.SYMBOL_CIRCLE);
                // Restores the saved link to the source output, or marks the input unconnected
                // when the saved data was rejected.
                input.OutputReference = isInvalid ? NodeTree.INVALID_GUID : nodeFileEntry.Inputs[i].ConnectionGuid;
                // Must run after the input is built, because it overwrites that input's
                // CompatibleTypes for the listed types.
                SetInputCompatibleTypes(input, inputTypes[i]);
                Inputs.Add(input);
            }

            for(int i = 0;i < outputTypes.Count; ++i)
            {
                OutputBase output = null;
                // Picks a typed output class for each value type. Flow, and any type without its
                // own case, falls back to a plain OutputBase, with the flow symbol for Flow and
                // the circle symbol otherwise.
                switch (outputTypes[i])
                {
                    case NodeFactory.VarType.Flow: 
                        output = new OutputBase(this.NodeTree, this.NodeInstanceGuid, 
                        isInvalid ? System.Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity, 
                        "", NodeFactory.VarType.Flow, NodeBase.SYMBOL_FLOW); 
                        break;

                    case NodeFactory.VarType.Bool: 
                        output = new BoolOutput(nodeTree, NodeInstanceGuid, 
                        isInvalid ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity, 
                        null, false, "Boolean"); break;

                    case NodeFactory.VarType.Color: 
                        output = new ColorOutput(nodeTree, NodeInstanceGuid, 
                        isInvalid ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity); break;

                    case NodeFactory.VarType.Float: 
                        output = new FloatOutput(nodeTree, NodeInstanceGuid, 
                        isInvalid ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity, null); break;

                    case NodeFactory.VarType.GameObject: 
                        output = new GameObjectOutput(nodeTree, NodeInstanceGuid, 
                        isInvalid ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity, null); break;

                    case NodeFactory.VarType.Int: 
                        output = new IntOutput(nodeTree, NodeInstanceGuid, 
                        isInvalid ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity, null); break;

                    case NodeFactory.VarType.String: 
                        output = new StringOutput(nodeTree, NodeInstanceGuid, 
                        isInvalid ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity, null); break;

                    case NodeFactory.VarType.TaskDescription: 
                        output = new TaskDescriptionOutput(nodeTree, NodeInstanceGuid, 
                        isInvalid ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity, null); break;

                    case NodeFactory.VarType.Vector2: 
                        output = new Vector2Output(nodeTree, NodeInstanceGuid, 
                        isInvalid ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity, null); break;
                    case NodeFactory.VarType.Vector3: 
                        output = new Vector3Output(nodeTree, NodeInstanceGuid, 
                        isInvalid ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity, null); break;

                    case NodeFactory.VarType.Vector4: 
                        output = new Vector4Output(nodeTree, NodeInstanceGuid, 
                        isInvalid ? Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity, null); break;

                    default: 
                        output = new OutputBase(this.NodeTree, this.NodeInstanceGuid, 
                        isInvalid ? System.Guid.NewGuid() : nodeFileEntry.Outputs[i].Identity, 
                        "", outputTypes[i], NodeBase.SYMBOL_CIRCLE); 
                        break;
                }

                if (output != null)
                {
                    // Restores the saved link to the target input, mirroring the OutputReference
                    // restore done for inputs.
                    output.InputReference = isInvalid ? NodeTree.INVALID_GUID : nodeFileEntry.Outputs[i].ConnectionGuid;
                    Outputs.Add(output);
                }
            }

            // Runs last so that overrides see Inputs and Outputs already filled. Because it is a
            // virtual call from a constructor, it runs before the derived constructor body.
            MakeIO();
        }

        protected virtual void MakeIO()
        {}

        /// <summary>
        /// Registers every connector in the caller's dictionaries, keyed by its guid.
        /// Dictionary.Add throws ArgumentException on a key that is already present, so a guid
        /// clash or a second call with the same dictionaries throws.
        /// </summary>
        public void CompileIO(Dictionary<Guid, InputBase> inputList, Dictionary<Guid, OutputBase> outputList)
        {
            foreach(var input in Inputs)
            {
                inputList.Add(input.InputGuid, input);
            }

            foreach(var output in Outputs)
            {
                outputList.Add(output.OutputGuid, output);
            }
        }

        /// <summary>
        /// The base version returns m_IsValid; derived nodes can override it with their own checks.
        /// </summary>
        public virtual bool Validate()
        {
            return m_IsValid;
        }

        /// <summary>
        /// Builds this hierarchy: the node box holds the title field and a content box, and the
        /// content box holds the input box and then the output box. The node box is placed at
        /// position through style left and top and added to root before the connectors add their
        /// own visuals.
        /// </summary>
        public virtual void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            m_NodeTreeVisualizer = visualizer;
            m_NodeBox = new VisualElement();
            m_NodeBox.AddToClassList(CLASS_NODE);
            m_NodeBox.style.left = position.x;
            m_NodeBox.style.top = position.y;
            

            m_TitleTextField = new TextField();
            m_TitleTextField.AddToClassList(CLASS_TITLE);
            // With isDelayed set, the ChangeEvent fires when the edit is committed rather than on
            // each keystroke, so OnEditTitle runs once per edit.
            m_TitleTextField.isDelayed = true;
            m_TitleTextField.value = Title;
            m_TitleTextField.label = Title;
            m_TitleTextField.RegisterCallback<ChangeEvent<string>>(OnEditTitle);
            // Dragging by the title bar moves the node through the visualizer.
            m_TitleTextField.AddManipulator(new NodeDragger(visualizer));
            m_TitleTextField.labelElement.style.display = DisplayStyle.Flex;
            // Finds the inner text input by its UI Toolkit name and hides it, so the title shows
            // as a plain label until ShowEditTitle swaps the two.
            m_TitleInputField = m_TitleTextField.Q("unity-text-input");
            m_TitleInputField.style.display = DisplayStyle.None;
            
            m_NodeBox.Add(m_TitleTextField);

            m_ContentBox = new VisualElement();
            m_ContentBox.AddToClassList(CLASS_CONTENT_BOX);

            m_InputBox = new VisualElement();
            m_InputBox.AddToClassList(CLASS_INPUTS);

            m_OutputBox = new VisualElement();
            m_OutputBox.AddToClassList(CLASS_OUTPUTS);

            m_ContentBox.Add(m_InputBox);
            m_ContentBox.Add(m_OutputBox);
            m_NodeBox.Add(m_ContentBox);

            root.Add(m_NodeBox);

            foreach(var input in Inputs)
            {
                input.InsertVisual(visualizer, m_InputBox);
            }

            foreach(var output in Outputs)
            {
                output.InsertVisual(visualizer, m_OutputBox);
            }
           
        }
        /// <summary>
        /// Does nothing unless CanEditTitle is set. Otherwise it hides the label, shows the text
        /// input and focuses it, so the user can type at once.
        /// </summary>
        public void ShowEditTitle()
        {
            if (!CanEditTitle)
                return;

            m_TitleTextField.labelElement.style.display = DisplayStyle.None;
            m_TitleInputField.style.display = DisplayStyle.Flex;
            m_TitleInputField.Focus();
        }
        /// <summary>
        /// Restores label mode and stores the new title; the Title setter also updates the label
        /// text.
        /// </summary>
        public void OnEditTitle(ChangeEvent<string> evt)
        {
            m_TitleInputField.style.display = DisplayStyle.None;
            m_TitleTextField.labelElement.style.display = DisplayStyle.Flex;
            Title = evt.newValue;
        }

        /// <summary>
        /// Matches by reference against each input's connector symbol and returns the first match
        /// in list order, or null.
        /// </summary>
        public InputBase FindInput(VisualElement element)
        {
            foreach (InputBase input in Inputs)
            {
                if (input.ConnectorSymbol == element)
                {
                    return input;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Converts the world point into each symbol's local space before hit-testing, because
        /// ContainsPoint expects local coordinates. The first input in list order whose symbol
        /// contains the point wins; null if none does.
        /// </summary>
        public InputBase FindInput(Vector2 positionInWorldSpace)
        {
            foreach (InputBase input in Inputs)
            {
                if (input.ConnectorSymbol.ContainsPoint(input.ConnectorSymbol.WorldToLocal(positionInWorldSpace)))
                    return input;
            }

            return null;
        }

        /// <summary>
        /// Reference match against each output's connector symbol; first match or null.
        /// </summary>
        public OutputBase FindOutput(VisualElement ve)
        {
            foreach(OutputBase output in Outputs)
            {
                if(output.ConnectorSymbol == ve)
                {
                    return output;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Same world-to-local hit test as the input version, applied to the outputs.
        /// </summary>
        public OutputBase FindOutput(Vector2 positionInWorldSpace)
        {
            foreach (OutputBase output in Outputs)
            {
                if (output.ConnectorSymbol.ContainsPoint(output.ConnectorSymbol.WorldToLocal(positionInWorldSpace)))
                    return output;
            }

            return null;
        }

        /// <summary>
        /// Idempotent: the CSS class and the flag change only when the requested state differs from
        /// the current one.
        /// </summary>
        public void Select(bool on)
        {
            if (on)
            {
                if (m_Selected) return;

                else
                {
                    m_NodeBox.AddToClassList(CLASS_NODE_SELECTED);
                    m_Selected = true;
                }
            }
            else
            {
                if (!m_Selected) return;

                else
                {
                    m_NodeBox.RemoveFromClassList(CLASS_NODE_SELECTED);
                    m_Selected = false;
                }
            }
        }
        /// <summary>
        /// Detaches the visual only if InsertVisual built one, then drops the node from
        /// NodeTree.NodeList if it is registered there.
        /// </summary>
        protected void RemoveNode()
        {
            if(m_NodeBox != null)
                m_NodeBox.parent.Remove(m_NodeBox);

            var nodeList = this.NodeTree.NodeList;
            if (nodeList.ContainsKey(NodeInstanceGuid))
            {
                nodeList.Remove(NodeInstanceGuid);
            }
        }

        /// <summary>
        /// Disconnects first, while NodeTree can still resolve the peers by guid, and only then
        /// removes the node itself.
        /// </summary>
        public virtual void DestroyNode()
        {
            DisconnectInputs();
            DisconnectOutputs();
            RemoveNode();
        }

        /// <summary>
        /// For each input that has a connection, clears the source output's InputReference so it no
        /// longer points here, then removes this input from NodeTree.Inputs.
        /// </summary>
        protected void DisconnectInputs()
        {
            foreach(var input in Inputs)
            {
                if (input.OutputReference != NodeTree.INVALID_GUID)
                {
                    var fromOutput = this.NodeTree.FindOutput(input.OutputReference);
                    if(fromOutput != null)
                    {
                        fromOutput.InputReference = NodeTree.INVALID_GUID;
                    }

                    this.NodeTree.Inputs.Remove(input.InputGuid);
                }
            }
        }

        /// <summary>
        /// For each output that has a connection, clears the target input's OutputReference, then
        /// removes this output from NodeTree.Outputs.
        /// </summary>
        protected void DisconnectOutputs()
        {
            foreach(var output in Outputs)
            {
                if(output.InputReference != NodeTree.INVALID_GUID)
                {
                    var toInput = this.NodeTree.FindInput(output.InputReference);
                    if(toInput != null)
                    {
                        toInput.OutputReference = NodeTree.INVALID_GUID;
                    }

                    this.NodeTree.Outputs.Remove(output.OutputGuid);
                }
            }
        }

        /// <summary>
        /// Does nothing unless a LogicRunner exists and is running. Otherwise it runs the action of
        /// the input connected to this node's first Flow output, if there is one.
        /// </summary>
        public void Run()
        {
            if (this.NodeTree.LogicRunner == null || !this.NodeTree.LogicRunner.IsRunning)
                return;

            var input = FindNextRunInput();
            
            if (input != null)
            {
                input.ExcuteRunAction();
            }
        }

        /// <summary>
        /// Only the first Flow output, in list order, is considered. Returns null when the node has
        /// no Flow output or that output is unconnected.
        /// </summary>
        public InputBase FindNextRunInput()
        {
            var flowOutputs = FindOutputsOfType(NodeFactory.VarType.Flow);
            if(flowOutputs.Count > 0)
            {
                var flowOutput = flowOutputs[0];
                if (flowOutput.InputReference != NodeTree.INVALID_GUID)
                {
                    return this.NodeTree.Inputs[flowOutput.InputReference];
                }
            }
            return null;
        }

        /// <summary>
        /// Lets derived nodes with several flow outputs continue along a chosen branch. A null
        /// argument or an unconnected output is a no-op.
        /// </summary>
        protected void RunFlowOutput(OutputBase flowOutput)
        {
            if (flowOutput == null || flowOutput.InputReference == NodeTree.INVALID_GUID)
                return;

            var input = this.NodeTree.Inputs[flowOutput.InputReference];
            if(input != null)
            {
                input.ExcuteRunAction();
            }
        }

        /// <summary>
        /// Linear search of this node's own inputs by guid; returns null if no input matches.
        /// </summary>
        public InputBase FindInput(Guid inputGuid)
        {
            foreach (InputBase input in Inputs)
            {
                if (input.InputGuid == inputGuid)
                {
                    return input;
                }
            }

            return null;
        }

        /// <summary>
        /// Linear search of this node's own outputs by guid; returns null if no output matches.
        /// </summary>
        public OutputBase FindOutput(Guid outputGuid)
        {
            foreach (OutputBase output in Outputs)
            {
                if (output.OutputGuid == outputGuid)
                {
                    return output;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new list in Outputs order, which is empty when no output has the given type.
        /// </summary>
        public List<OutputBase> FindOutputsOfType(NodeFactory.VarType type)
        {
            var outputList = new List<OutputBase>();
            foreach(var output in Outputs)
            {
                if(output.Type == type)
                {
                    outputList.Add(output);
                }
            }
            return outputList;
        }

        /// <summary>
        /// Returns a new list in Inputs order, which is empty when no input has the given type.
        /// </summary>
        public List<InputBase> FindInputsOfType(NodeFactory.VarType type)
        {
            var inputList = new List<InputBase>();
            foreach (var input in Inputs)
            {
                if (input.Type == type)
                {
                    inputList.Add(input);
                }
            }
            return inputList;
        }

        /// <summary>
        /// The base node has no extra data and returns null.
        /// </summary>
        public virtual string GetExtraData(NodeFile nodeFile) {
            return null;
        }

        /// <summary>
        /// The base node references no assets and returns null.
        /// </summary>
        public virtual List<Guid> GetAssetReferences()
        {
            return null;
        }

        /// <summary>
        /// Float, Bool and Int inputs share one list of the three. A String input gets GameObject,
        /// the three numeric types and Vector2 to Vector4, but not String, Color or
        /// TaskDescription. Vector inputs list only their own size or larger: a Vector3 input gets
        /// Vector3 and Vector4, so Vector2 is not in its list. Other types keep whatever InputBase
        /// set.
        /// </summary>
        private void SetInputCompatibleTypes(InputBase input, NodeFactory.VarType type)
        {
            switch(type)
            {
                case NodeFactory.VarType.String:
                {
                    input.CompatibleTypes = new List<NodeFactory.VarType>() 
                    {
                        NodeFactory.VarType.GameObject,
                        NodeFactory.VarType.Float,
                        NodeFactory.VarType.Bool,
                        NodeFactory.VarType.Int,
                        NodeFactory.VarType.Vector2,
                        NodeFactory.VarType.Vector3,
                        NodeFactory.VarType.Vector4
                    };
                    break;
                }

                case NodeFactory.VarType.Float:
                case NodeFactory.VarType.Bool:
                case NodeFactory.VarType.Int:
                {
                    input.CompatibleTypes = new List<NodeFactory.VarType>()
                    {
                        NodeFactory.VarType.Float,
                        NodeFactory.VarType.Bool,
                        NodeFactory.VarType.Int
                    };
                    break;
                }

                case NodeFactory.VarType.Vector2:
                {
                    input.CompatibleTypes = new List<NodeFactory.VarType>()
                    {
                        NodeFactory.VarType.Vector2,
                        NodeFactory.VarType.Vector3,
                        NodeFactory.VarType.Vector4
                    };
                    break;
                }

                case NodeFactory.VarType.Vector3:
                {
                    input.CompatibleTypes = new List<NodeFactory.VarType>()
                    {
                        NodeFactory.VarType.Vector3,
                        NodeFactory.VarType.Vector4
                    };

                    break;
                }
            }
        }
    }
}
