/*
 * Defines graph nodes of several kinds. Int and String signal nodes read and write a signal that
 * SignalsManager finds by GUID. An event node fires its flow output whenever a StringSignal
 * changes. Text, Vector2, Vector3 and Vector4 nodes hold a literal value or act as a variable. The
 * signal nodes save only the signal GUID as extra data and read it back from the node file's
 * string list; if the signal is missing or of another type, the constructor sets m_IsValid to
 * false and throws. The value nodes assign VariableMode first and then build their pins, making an
 * input only when IsSetter is true and an output only when IsGetter is true, with the stored value
 * taken from the file's typed list under the output's identity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Signals;


namespace WorldBuilder.Nodes {
/// <summary>
/// Node bound to one IntSignal: the Set flow input writes the int input into the signal, and the
/// Int output reads the signal's current value whenever it is pulled.
/// </summary>
public class IntSignalNode : NodeBase, INodeBase
{
    public static string NODE_GUID
    {
        // NodeClassGuid parses this string on every read, so it must stay a well-formed GUID.
        get => "d10d6027-df06-4e6f-8190-4e6720ddf2b2";
    }


    public static string NODE_CLASS_NAME {
        get => "Int Signal";
    }


    public override System.Guid NodeClassGuid {
        get => System.Guid.Parse(NODE_GUID);
    }


    public override string NodeClassName {
        get => NODE_CLASS_NAME;
    }


    // This node isn't searchable since users are expected to create these nodes from the NodeExplorer.
    public static bool IsSearchable {
        get => false;
    }


    /// <summary>
    /// Pin layout passed to the base constructor: index 0 is flow and index 1 is the int, which is
    /// the order MakeIO relies on when it takes Inputs[0] and Inputs[1].
    /// </summary>
    private static List<NodeFactory.VarType> m_InputTypes =  new List<NodeFactory.VarType> { NodeFactory.VarType.Flow, NodeFactory.VarType.Int};
    public static List<NodeFactory.VarType> InputTypes {
        get => m_InputTypes;
    }
    
    
    /// <summary>
    /// Same order for outputs: flow at 0 and the int value at 1, matching Outputs[0] and Outputs[1]
    /// in MakeIO.
    /// </summary>
    private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Flow, NodeFactory.VarType.Int };
    public static List<NodeFactory.VarType> OutputTypes {
        get => m_OutputTypes;
    }


    InputBase m_FlowInput;
    InputBase m_IntInput;

    OutputBase m_FlowOutput;
    IntOutput m_IntOutput;

    /// <summary>
    /// Identity of the bound signal; GetExtraData writes it out and the file constructor parses it
    /// back.
    /// </summary>
    System.Guid m_VarGuid;

    /// <summary>
    /// Filled by FindSignal during construction; RunAction writes through this cached reference and
    /// GetValue reads from it.
    /// </summary>
    private IntSignal m_IntSignal = null;


    /// <summary>
    /// New node gets a fresh instance GUID and no file entry; FindSignal throws if varGuid does not
    /// name an IntSignal, so construction fails for a missing or non-int signal.
    /// </summary>
    public IntSignalNode(NodeTree nodeTree, System.Guid varGuid) : base(nodeTree, Guid.NewGuid(), null, m_InputTypes, m_OutputTypes) {
        m_VarGuid = varGuid;
        FindSignal();
    }


    public IntSignalNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {
        // ExtraDataStringId indexes the file's string list, where the GUID text from GetExtraData
        // was stored; with no id, Guid.Empty's text is used instead, and Guid.Parse throws on text
        // that is not a GUID.
        string varGuidString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : System.Guid.Empty.ToString();
        m_VarGuid = Guid.Parse(varGuidString);
        FindSignal();
    }
    
    
    /// <summary>
    /// Wires the pins at the indexes laid out by m_InputTypes and m_OutputTypes, naming them and
    /// attaching the run and value callbacks.
    /// </summary>
    protected override void MakeIO() {
        m_FlowInput = Inputs[0];
        m_FlowInput.DisplayName = "Set";
        // Firing the Set flow input calls RunAction, which stores the int input into the signal.
        m_FlowInput.RunAction = RunAction;

        m_IntInput = Inputs[1];
        m_IntInput.DisplayName = "value";

        m_FlowOutput = Outputs[0];

        // Outputs[1] must be an IntOutput; otherwise the as cast gives null and the next line
        // throws.
        m_IntOutput = Outputs[1] as IntOutput;
        m_IntOutput.DisplayName = "Value";
        // The output has no stored value of its own; each read calls GetValue.
        m_IntOutput.SetGetValueFunc( GetValue );
    }
    
    
    private void FindSignal() {
        // The as cast returns null both when no value has this GUID and when the value is not an
        // IntSignal, so both cases lead to the throw below.
        m_IntSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as IntSignal;

        if(m_IntSignal == null) {
            m_IsValid = false;
            throw new System.Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
        }
    }

    
    /// <summary>
    /// Queries the manager again instead of trusting m_IntSignal, so the result reflects whether
    /// the signal is still registered now.
    /// </summary>
    public override bool Validate() {
        IntSignal intSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as IntSignal;
        m_IsValid = intSignal != null;
        return m_IsValid;
    }

    
    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position) {
        base.InsertVisual(visualizer, root, position);

        // Name this Node after the Signal's Name
        if(m_IntSignal != null) {
            // Title is set after base.InsertVisual so the signal's name replaces the default
            // title; with no cached signal, the default stays.
            Title = m_IntSignal.Name;
        }
    }


    /// <summary>
    /// Only the signal GUID is saved; the signal's value is not part of the node's data.
    /// </summary>
    public override string GetExtraData(NodeFile nodeFile) {
        return m_VarGuid.ToString();
    }
    
    
    private void RunAction() {
        // The null-conditional skips the write when no signal is cached; in either case Run is
        // still called afterwards.
        m_IntSignal?.ChangeValue(m_IntInput.GetInt());
            
        Run();
    }

    
    /// <summary>
    /// Two guards come before the read: if the manager no longer holds the GUID, it logs and
    /// returns 0 even though the cache may still hold a signal; if the cache is null, it also
    /// returns 0.
    /// </summary>
    int GetValue() {

        var value = SignalsManager.Instance.GetValueByGuid(m_VarGuid);

        if(value == null) {
            Debug.LogError(String.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
            return 0;
        }


        if(m_IntSignal == null) {
            Debug.LogError("m_IntValue is null.");
            return 0;
        }


        // Returns the cached signal's value, not the object just looked up; the lookup above only
        // serves as an existence check.
        return m_IntSignal.Value;
    }
}
}


namespace WorldBuilder.Nodes {
/// <summary>
/// Text node that holds a string literal or acts as a string variable; in setter mode it has a
/// string input, and in getter mode a string output carrying the stored text.
/// </summary>
public class StringNode : NodeBase, INodeBase
{
    public static string NODE_GUID
    {
        get => "d54e2397-533d-4772-9cd1-ae8339f270f1";
    }


    public static string NODE_CLASS_NAME {
        get => "Text";
    }


    public override System.Guid NodeClassGuid {
        get => System.Guid.Parse(NODE_GUID);
    }


    public override string NodeClassName {
        get => NODE_CLASS_NAME;
    }





    StringOutput m_StringOutput;
    InputBase    m_StringInput;





    /// <summary>
    /// A new node is a literal with empty text; its pins get fresh identities, and INVALID_GUID
    /// marks their references as not yet pointing at any other pin.
    /// </summary>
    public StringNode(NodeTree nodeTree, System.Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid) {
        VariableMode = VarMode.literal;

        MakeIO(nodeInstanceGuid, "", System.Guid.NewGuid(), NodeTree.INVALID_GUID, System.Guid.NewGuid(), NodeTree.INVALID_GUID);
    }

    public StringNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity){
        // VariableMode is assigned before MakeIO, which reads IsSetter and IsGetter to decide
        // which pins to build.
        VariableMode = nodeFileEntry.VarMode;

        // File fields are read only for pins this mode has: the text comes from StringList under
        // the output's identity, and the input and output ids and links come from entry index 0 of
        // each list.
        MakeIO(
            nodeFileEntry.Identity,
            this.IsGetter ? nodeFile.StringList[nodeFileEntry.Outputs[0].Identity] : "",
            this.IsSetter ? nodeFileEntry.Inputs[0].Identity        : NodeTree.INVALID_GUID,
            this.IsSetter ? nodeFileEntry.Inputs[0].ConnectionGuid  : NodeTree.INVALID_GUID,
            this.IsGetter ? nodeFileEntry.Outputs[0].Identity       : NodeTree.INVALID_GUID,
            this.IsGetter ? nodeFileEntry.Outputs[0].ConnectionGuid : NodeTree.INVALID_GUID
        );
    }
    
    
    /// <summary>
    /// A node may get an input, an output, both or neither, depending on IsSetter and IsGetter;
    /// m_StringInput or m_StringOutput stays null when its pin is not built.
    /// </summary>
    private void MakeIO(System.Guid nodeInstanceGuid, string stringValue, System.Guid inputId, System.Guid inputRef, System.Guid outputId, System.Guid outputRef) {
        if(IsSetter) {
            m_StringInput = new InputBase(this.NodeTree, nodeInstanceGuid, inputId, "", NodeFactory.VarType.String, SYMBOL_CIRCLE_FILLED);
            m_StringInput.OutputReference = inputRef;
            Inputs.Add(m_StringInput);
        }

        if(IsGetter) {
            // Passes null for the value callback so the output keeps its own StringValue, and
            // passes IsEditable to control whether the text can be edited.
            m_StringOutput = new StringOutput(this.NodeTree, nodeInstanceGuid, outputId, null, IsEditable);
            m_StringOutput.StringValue = stringValue;
            m_StringOutput.InputReference = outputRef;
            Outputs.Add(m_StringOutput);
        }
    }
    
    
    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position) {
        base.InsertVisual(visualizer, root, position);

        // Setter-only nodes have no output, so the text field is touched only when one exists.
        if(m_StringOutput != null) {
            // Runs after base.InsertVisual, where the output's TextField is used, and lets the
            // text span several lines.
            m_StringOutput.TextField.multiline = true;
        }

        CanEditTitle = true;
    }
}
}


namespace WorldBuilder.Nodes {
/// <summary>
/// Node with no inputs that fires its "On Value Changed" flow output whenever the bound
/// StringSignal changes, and exposes the old and new strings as two read-only outputs.
/// </summary>
public class StringSignalEventNode : NodeBase, INodeBase
{
    public static string NODE_GUID
    {
        get => "8fb93140-9498-4a15-93c1-67bee769d811";
    }


    public static string NODE_CLASS_NAME {
        get => "String Signal Event";
    }


    public override System.Guid NodeClassGuid {
        get => System.Guid.Parse(NODE_GUID);
    }


    public override string NodeClassName {
        get => NODE_CLASS_NAME;
    }


    // This node isn't searchable since users are expected to create these nodes from the NodeExplorer.
    public static bool IsSearchable {
        get => false;
    }

    OutputBase m_FlowOutput;
    StringOutput m_OldValueOutput;

    StringOutput m_NewValueOutput;

    System.Guid m_VarGuid;

    /// <summary>
    /// Both strings are updated only by OnValueChanged, so they read as empty until the first
    /// change arrives.
    /// </summary>
    private string m_OldValue = "";
    private string m_NewValue = "";


    /// <summary>
    /// MakeIO both builds the pins and subscribes to the signal, and it throws if varGuid does not
    /// name a StringSignal.
    /// </summary>
    public StringSignalEventNode(NodeTree nodeTree, System.Guid varGuid) : base(nodeTree, Guid.NewGuid()) {
        m_VarGuid = varGuid;
        MakeIO(NodeInstanceGuid, varGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
    }
    
    
    
    public StringSignalEventNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity) {
        // Same GUID recovery as in the other signal nodes: the saved text comes from the string
        // list, and Guid.Empty's text is used when there is no id.
        string varGuidString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : System.Guid.Empty.ToString();
        m_VarGuid = Guid.Parse(varGuidString);
        
        // Outputs 0, 1 and 2 are the flow, old-value and new-value pins, the same order in which
        // MakeIO adds them; an entry with fewer than three outputs throws here.
        MakeIO(
            nodeFileEntry.Identity,
            m_VarGuid,
            nodeFileEntry.Outputs[0].Identity,
            nodeFileEntry.Outputs[0].ConnectionGuid,
            nodeFileEntry.Outputs[1].Identity,
            nodeFileEntry.Outputs[1].ConnectionGuid,
            nodeFileEntry.Outputs[2].Identity,
            nodeFileEntry.Outputs[2].ConnectionGuid
        );
    }
    
    
    private void MakeIO(
        System.Guid nodeInstanceGuid,
        System.Guid varGuid,
        System.Guid flowOutputId,
        System.Guid flowOutputRef,
        System.Guid oldValueOutputId,
        System.Guid oldValueOutputRef,
        System.Guid newValueOutputId,
        System.Guid newValueOutputRef
    ){
        m_FlowOutput = new OutputBase(this.NodeTree, nodeInstanceGuid, flowOutputId, "On Value Changed", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_FlowOutput.InputReference = flowOutputRef;
        Outputs.Add(m_FlowOutput);


        // Built with GetOldValue as the value callback and false as the last argument, so the pin
        // reports m_OldValue and is not editable.
        m_OldValueOutput = new StringOutput(this.NodeTree, nodeInstanceGuid, oldValueOutputId, GetOldValue, false);
        m_OldValueOutput.InputReference = oldValueOutputRef;
        m_OldValueOutput.DisplayName = "Old Value";
        Outputs.Add(m_OldValueOutput);



        // Same pattern as the old-value pin, but reads m_NewValue.
        m_NewValueOutput = new StringOutput(this.NodeTree, nodeInstanceGuid, newValueOutputId, GetNewValue, false);
        m_NewValueOutput.InputReference = newValueOutputRef;
        m_NewValueOutput.DisplayName = "New Value";
        Outputs.Add(m_NewValueOutput);

        
        // find the SignalsManager, find the Var by its GUID, cast it to a string signal, and attach to OnValueChanged
        var signal = SignalsManager.Instance.GetValueByGuid(varGuid) as StringSignal;
        
        if(signal != null) {
            // The signal's event keeps a reference to this node's handler, so each later change
            // calls OnValueChanged on this instance.
            signal.OnValueChanged += OnValueChanged;
        }
        else {
            m_IsValid = false;
            throw new System.Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
        }
    }


    
    /// <summary>
    /// Checks the manager each time, since this node keeps no cached signal.
    /// </summary>
    public override bool Validate() {
        StringSignal stringSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as StringSignal;
        m_IsValid = stringSignal != null;
        return m_IsValid;
    }

    
    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position) {
        base.InsertVisual(visualizer, root, position);

        // Name this Node after the Signal's Name
        StringSignal signal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as StringSignal;
        if(signal != null) {
            Title = signal.Name;
        }
    }


    /// <summary>
    /// Public entry that runs the node's flow.
    /// </summary>
    public void RunAction() {
        Run();
    }

    string GetOldValue() {
        return m_OldValue;
    }


    string GetNewValue() {
        return m_NewValue;
    }


    /// <summary>
    /// Both values are stored before RunAction, so nodes that read the Old Value or New Value
    /// outputs during this run see this change's pair.
    /// </summary>
    private void OnValueChanged(string oldValue, string newValue) {
        m_OldValue = oldValue;
        m_NewValue = newValue;
        RunAction();
    }


    /// <summary>
    /// Only the signal GUID is saved; the old and new values are not.
    /// </summary>
    public override string GetExtraData(NodeFile nodeFile) {
        return m_VarGuid.ToString();
    }
}
}


namespace WorldBuilder.Nodes {
/// <summary>
/// String counterpart of IntSignalNode: the Set flow input writes the string input into the signal,
/// and the Value output reads the signal's current string.
/// </summary>
public class StringSignalNode : NodeBase, INodeBase
{
    public static string NODE_GUID
    {
        get => "81ed2705-b96d-49f1-bf9e-f134ead387c5";
    }


    public static string NODE_CLASS_NAME {
        get => "String Signal";
    }


    public override System.Guid NodeClassGuid {
        get => System.Guid.Parse(NODE_GUID);
    }


    public override string NodeClassName {
        get => NODE_CLASS_NAME;
    }


    // This node isn't searchable since users are expected to create these nodes from the NodeExplorer.
    public static bool IsSearchable {
        get => false;
    }


    /// <summary>
    /// Index 0 is flow and index 1 is the string, matching Inputs[0] and Inputs[1] in MakeIO.
    /// </summary>
    private static List<NodeFactory.VarType> m_InputTypes =  new List<NodeFactory.VarType> { NodeFactory.VarType.Flow, NodeFactory.VarType.String};
    public static List<NodeFactory.VarType> InputTypes {
        get => m_InputTypes;
    }
    
    
    /// <summary>
    /// Outputs follow the same order: flow at 0 and the string value at 1.
    /// </summary>
    private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Flow, NodeFactory.VarType.String };
    public static List<NodeFactory.VarType> OutputTypes {
        get => m_OutputTypes;
    }


    InputBase m_FlowInput;
    InputBase m_StringInput;

    OutputBase m_FlowOutput;
    StringOutput    m_StringOutput;

    System.Guid m_VarGuid;

    private StringSignal m_StringSignal = null;


    /// <summary>
    /// Throws through FindSignal when varGuid does not name a StringSignal.
    /// </summary>
    public StringSignalNode(NodeTree nodeTree, System.Guid varGuid) : base(nodeTree, Guid.NewGuid(), null, m_InputTypes, m_OutputTypes) {
        m_VarGuid = varGuid;
        FindSignal();
    }


    public StringSignalNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {
        // ExtraDataStringId points at the GUID text that GetExtraData saved; with no id,
        // Guid.Empty's text is parsed.
        string varGuidString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : System.Guid.Empty.ToString();
        m_VarGuid = Guid.Parse(varGuidString);
        FindSignal();
    }
    
    
    protected override void MakeIO() {
        m_FlowInput = Inputs[0];
        m_FlowInput.DisplayName = "Set";
        m_FlowInput.RunAction = RunAction;

        m_StringInput = Inputs[1];
        m_StringInput.DisplayName = "value";

        m_FlowOutput = Outputs[0];

        // Outputs[1] must be a StringOutput; otherwise the as cast gives null and the next line
        // throws.
        m_StringOutput = Outputs[1] as StringOutput;
        m_StringOutput.DisplayName = "Value";
        // Every read of the Value pin calls GetValue, so it always shows the signal's current
        // string.
        m_StringOutput.SetGetValueFunc( GetValue );
    }
    
    
    private void FindSignal() {
        // A null result covers both a missing GUID and a signal of another type.
        m_StringSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as StringSignal;

        if(m_StringSignal == null) {
            m_IsValid = false;
            throw new System.Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
        }
    }

    
    /// <summary>
    /// Rechecks the manager rather than the cache, so removing the signal makes the node invalid.
    /// </summary>
    public override bool Validate() {
        StringSignal stringSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as StringSignal;
        m_IsValid = stringSignal != null;
        return m_IsValid;
    }

    
    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position) {
        base.InsertVisual(visualizer, root, position);

        // Name this Node after the Signal's Name
        if(m_StringSignal != null) {
            Title = m_StringSignal.Name;
        }
    }


    public override string GetExtraData(NodeFile nodeFile) {
        return m_VarGuid.ToString();
    }
    
    
    private void RunAction() {
        // The write is skipped when no signal is cached; Run is still called after it.
        m_StringSignal?.ChangeValue(m_StringInput.GetString());            
        Run();
    }
    

    /// <summary>
    /// Returns "" and logs an error if the GUID is no longer registered or the cache is null;
    /// otherwise it returns the cached signal's value.
    /// </summary>
    string GetValue() {

        var value = SignalsManager.Instance.GetValueByGuid(m_VarGuid);

        if(value == null) {
            Debug.LogError(String.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
            return "";
        }


        if(m_StringSignal == null) {
            Debug.LogError("m_StringValue is null.");
            return "";
        }


        return m_StringSignal.Value;
    }
}
}


namespace WorldBuilder.Nodes
{
	/// <summary>
	/// Node holding a Vector2 literal or acting as a Vector2 variable, with a Vector2 input in
	/// setter mode and an output carrying the stored vector in getter mode.
	/// </summary>
	public class Vector2Node : NodeBase, INodeBase
	{
		public static string NODE_GUID
		{
			get => "cb17a9aa-4a0a-45ff-8682-ebcbe2ea71f9";
		}

		public static string NODE_CLASS_NAME
		{
			get => "Vector2";
		}

		public override Guid NodeClassGuid
		{
			get => Guid.Parse(NODE_GUID);
		}

		public override string NodeClassName
		{
			get => NODE_CLASS_NAME;
		}

		Vector2Output m_Vector2Output;
		InputBase m_Vector2Input;


		/// <summary>
		/// A new node is a literal set to Vector2.zero, with fresh pin identities and unlinked
		/// references.
		/// </summary>
		public Vector2Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
		{
			VariableMode = VarMode.literal;

			Initialize(nodeInstanceGuid, Vector2.zero, Guid.NewGuid(), NodeTree.INVALID_GUID,
				Guid.NewGuid(), NodeTree.INVALID_GUID);
		}

        public Vector2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity){
		    VariableMode = nodeFileEntry.VarMode;

            // The stored vector comes from Vector2List under the output's identity, and only in
            // getter mode; otherwise zero is passed and never used.
            Initialize(
                nodeFileEntry.Identity,
                this.IsGetter ? nodeFile.Vector2List[nodeFileEntry.Outputs[0].Identity] : Vector2.zero,
                this.IsSetter ? nodeFileEntry.Inputs[0].Identity        : NodeTree.INVALID_GUID,
                this.IsSetter ? nodeFileEntry.Inputs[0].ConnectionGuid  : NodeTree.INVALID_GUID,
                this.IsGetter ? nodeFileEntry.Outputs[0].Identity       : NodeTree.INVALID_GUID,
                this.IsGetter ? nodeFileEntry.Outputs[0].ConnectionGuid : NodeTree.INVALID_GUID
            );
        }


		void Initialize(Guid nodeInstanceGuid, Vector2 vector2,
			Guid inputId, Guid inputRef, Guid outputId, Guid outputRef)
		{
			if (IsSetter)
			{
				m_Vector2Input = new InputBase(this.NodeTree, nodeInstanceGuid, inputId, "Vector2", NodeFactory.VarType.Vector2, SYMBOL_CIRCLE_FILLED);
				m_Vector2Input.OutputReference = inputRef;
				Inputs.Add(m_Vector2Input);
			}

			if (IsGetter )
			{
				// Null means no value callback, so the output serves the Vector2Value assigned on
				// the next line.
				m_Vector2Output = new Vector2Output(this.NodeTree, nodeInstanceGuid, outputId, null, IsGetter);
				m_Vector2Output.Vector2Value = vector2;
				m_Vector2Output.InputReference = outputRef;
				Outputs.Add(m_Vector2Output);
			}
			
			// Unlike StringNode, which sets this in InsertVisual, this node allows title editing
			// from construction.
			CanEditTitle = true;
        }


        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position) {
			base.InsertVisual(visualizer, root, position);

			if (IsEditable)
			{
                // "R" with the invariant culture writes the vector in round-trip form with '.' as
                // the decimal separator in every locale, and SetValueWithoutNotify fills the field
                // without raising its change callbacks.
                m_Vector2Output.TextField.SetValueWithoutNotify(m_Vector2Output.Vector2Value.ToString("R", CultureInfo.InvariantCulture));

			}
        }
	}
}


namespace WorldBuilder.Nodes
{
	/// <summary>
	/// Vector3 version of Vector2Node, with the same pin rules and the stored value taken from the
	/// file's Vector3List.
	/// </summary>
	public class Vector3Node : NodeBase, INodeBase
	{
		public static string NODE_GUID
		{
			get => "f17dddda-7c5f-4aac-8582-626a62900ab5";
		}

		public static string NODE_CLASS_NAME
		{
			get => "Vector3";
		}

		public override Guid NodeClassGuid
		{
			get => Guid.Parse(NODE_GUID);
		}

		public override string NodeClassName
		{
			get => NODE_CLASS_NAME;
		}

		Vector3Output m_Vector3Output;
		InputBase m_Vector3Input;


		/// <summary>
		/// Starts as a literal at Vector3.zero with fresh pin identities.
		/// </summary>
		public Vector3Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
		{
			VariableMode = VarMode.literal;

			Initialize(nodeInstanceGuid, Vector3.zero, Guid.NewGuid(), NodeTree.INVALID_GUID,
				Guid.NewGuid(), NodeTree.INVALID_GUID);
		}

        public Vector3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity){
		    VariableMode = nodeFileEntry.VarMode;

            // Index 0 of Inputs and Outputs is read only for the pins that the mode builds.
            Initialize(
                nodeFileEntry.Identity,
                this.IsGetter ? nodeFile.Vector3List[nodeFileEntry.Outputs[0].Identity] : Vector3.zero,
                this.IsSetter ? nodeFileEntry.Inputs[0].Identity        : NodeTree.INVALID_GUID,
                this.IsSetter ? nodeFileEntry.Inputs[0].ConnectionGuid  : NodeTree.INVALID_GUID,
                this.IsGetter ? nodeFileEntry.Outputs[0].Identity       : NodeTree.INVALID_GUID,
                this.IsGetter ? nodeFileEntry.Outputs[0].ConnectionGuid : NodeTree.INVALID_GUID
            );
        }


		void Initialize(Guid nodeInstanceGuid, Vector3 vector3,
			Guid inputId, Guid inputRef, Guid outputId, Guid outputRef)
		{
			if (IsSetter)
			{
				m_Vector3Input = new InputBase(this.NodeTree, nodeInstanceGuid, inputId, "Vector3", NodeFactory.VarType.Vector3, SYMBOL_CIRCLE_FILLED);
				m_Vector3Input.OutputReference = inputRef;
				Inputs.Add(m_Vector3Input);
			}

			if (IsGetter )
			{
				// The null callback leaves the output serving its own Vector3Value.
				m_Vector3Output = new Vector3Output(this.NodeTree, nodeInstanceGuid, outputId, null, IsGetter);
				m_Vector3Output.Vector3Value = vector3;
				m_Vector3Output.InputReference = outputRef;
				Outputs.Add(m_Vector3Output);
			}
			
			CanEditTitle = true;
        }


        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position) {
			base.InsertVisual(visualizer, root, position);

			if (IsEditable)
			{
                // Shows the stored vector in round-trip, culture-independent text without raising
                // change events.
                m_Vector3Output.TextField.SetValueWithoutNotify(m_Vector3Output.Vector3Value.ToString("R", CultureInfo.InvariantCulture));
			}
        }
	}
}


namespace WorldBuilder.Nodes
{
	/// <summary>
	/// Vector4 version of the vector nodes; its stored value comes from Vector4List.
	/// </summary>
	public class Vector4Node : NodeBase, INodeBase
	{
		public static string NODE_GUID
		{
			get => "75574241-e508-47ae-a01b-c32754925e52";
		}

		public static string NODE_CLASS_NAME
		{
			get => "Vector4";
		}

		public override Guid NodeClassGuid
		{
			get => Guid.Parse(NODE_GUID);
		}

		public override string NodeClassName
		{
			get => NODE_CLASS_NAME;
		}

		Vector4Output m_Vector4Output;
		InputBase m_Vector4Input;


		/// <summary>
		/// Starts as a literal at Vector4.zero with fresh pin identities.
		/// </summary>
		public Vector4Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
		{
			VariableMode = VarMode.literal;

			Initialize(nodeInstanceGuid, Vector4.zero, Guid.NewGuid(), NodeTree.INVALID_GUID,
				Guid.NewGuid(), NodeTree.INVALID_GUID);
		}
        
        
        public Vector4Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity){
		    VariableMode = nodeFileEntry.VarMode;

            // The Vector4 value is read only in getter mode, keyed by the output's identity.
            Initialize(
                nodeFileEntry.Identity,
                this.IsGetter ? nodeFile.Vector4List[nodeFileEntry.Outputs[0].Identity] : Vector4.zero,
                this.IsSetter ? nodeFileEntry.Inputs[0].Identity        : NodeTree.INVALID_GUID,
                this.IsSetter ? nodeFileEntry.Inputs[0].ConnectionGuid  : NodeTree.INVALID_GUID,
                this.IsGetter ? nodeFileEntry.Outputs[0].Identity       : NodeTree.INVALID_GUID,
                this.IsGetter ? nodeFileEntry.Outputs[0].ConnectionGuid : NodeTree.INVALID_GUID
            );
        }


        void Initialize(
            Guid nodeInstanceGuid,
            Vector4 vector4Value,
            Guid inputId,
            Guid inputRef,
            Guid outputId,
            Guid outputRef
        ){
            if (IsSetter)
            {
                m_Vector4Input = new InputBase(
                    this.NodeTree,
                    nodeInstanceGuid,
                    inputId,
                    "Vector4",
                    NodeFactory.VarType.Vector4,
                    SYMBOL_CIRCLE_FILLED
                );
				m_Vector4Input.OutputReference = inputRef;
				Inputs.Add(m_Vector4Input);
			}

			if (IsGetter )
			{
				// The null callback leaves the output serving its own Vector4Value.
				m_Vector4Output = new Vector4Output(this.NodeTree, nodeInstanceGuid, outputId, null, IsGetter);
				m_Vector4Output.Vector4Value = vector4Value;
				m_Vector4Output.InputReference = outputRef;
				Outputs.Add(m_Vector4Output);
			}
			
			CanEditTitle = true;
        }


        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position) {
			base.InsertVisual(visualizer, root, position);

			// Unlike the Vector2 and Vector3 nodes, this one also checks that the output exists,
			// so a setter-only node with IsEditable true does not touch a null output.
			if( IsEditable && m_Vector4Output != null ){
                m_Vector4Output.Vector4Value = m_Vector4Output.Vector4Value;
			}
        }
	}
}
