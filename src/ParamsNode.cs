/*
 * Stores and reads named string parameters in the reference provider's HopperParameters
 * dictionary. The key is typed into a text field on the node and saved as its extra data. When the
 * flow input fires, a connected Value input is written under that key before the flow continues,
 * and the Value output reads the current entry on demand. The pin order built in MakeIO is the
 * order the file constructor reads back by index.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes;
using UnityEngine.UIElements;

public class ParamsNode: NodeBase
{
    OutputBase m_FlowOutput;
    StringOutput m_StringOutput;

    InputBase m_StringInput;

    TextField m_KeyTextField;

    /// <summary>
    /// Dictionary key. It starts empty for new nodes and is updated on each text-field change.
    /// </summary>
    private string m_KeyString = "";

    //Inspector
    public static string NODE_GUID { get { return "f1d853ad-4fec-47e2-956e-bc0980c6dc60"; } }
    public static string NODE_CLASS_NAME { get { return "System Parameter"; } }

    public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
    public override string NodeClassName { get { return NODE_CLASS_NAME; } }

    //constructors
    public ParamsNode(NodeTree nodeTree, Guid varGuid) : base(nodeTree, Guid.NewGuid())
    {
        // A new node gives the instance and all four pins fresh ids with no connections.
        MakeIO(NodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
    }

    public ParamsNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)//forBinaryLoad
    {
        // The key comes from the file's string list. A fixed default string is used when no extra
        // data was saved.
        m_KeyString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : "00000000-0000-0000-0000-000000000000";

        // Inputs 0 and 1 are flow and Value, and outputs 0 and 1 are flow and Value, matching the
        // order in MakeIO.
        MakeIO(nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid, nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid, nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid);
    }

    void MakeIO(Guid nodeInstanceGuid, Guid flowInputId, Guid flowInputRef, Guid stringInputId, Guid stringInputRef, Guid flowOutputId, Guid flowOutputRef, Guid stringOutputId, Guid stringOutputRef)
    {
        var flowIn = new InputBase(NodeTree, nodeInstanceGuid, flowInputId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        flowIn.OutputReference = flowInputRef;
        flowIn.RunAction = RunAction;
        Inputs.Add(flowIn);

        m_StringInput = new InputBase(NodeTree, nodeInstanceGuid, stringInputId, "Value", NodeFactory.VarType.String, SYMBOL_CIRCLE_FILLED);
        m_StringInput.OutputReference = stringInputRef;
        Inputs.Add(m_StringInput);

        m_FlowOutput = new OutputBase(NodeTree, nodeInstanceGuid, flowOutputId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_FlowOutput.InputReference = flowOutputRef;
        Outputs.Add(m_FlowOutput);

        m_StringOutput = new StringOutput(NodeTree, nodeInstanceGuid, stringOutputId, GetValue);
        m_StringOutput.InputReference = stringOutputRef;
        m_StringOutput.DisplayName = "Value";
        Outputs.Add(m_StringOutput);
    }

    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
    {
        base.InsertVisual(visualizer, root, position);

        // The key field is created after the base visual, filled from the stored key and inserted
        // at index 1 of m_NodeBox.
        m_KeyTextField = NodeTree.ReferenceProvider.ElementFactory.CreateTextField(null, "Key");
        m_KeyTextField.value = m_KeyString;

        m_KeyTextField.RegisterCallback<ChangeEvent<string>>(OnKeyChanged);
        m_NodeBox.Insert(1, m_KeyTextField);
    }

    /// <summary>
    /// Fires on every edit, so the key follows the field text as it is typed.
    /// </summary>
    protected virtual  void OnKeyChanged(ChangeEvent<string> e)
    {
        m_KeyString = e.newValue;
    }

    public override string GetExtraData(NodeFile nodeFile)
    {
        return m_KeyString;
    }

    /// <summary>
    /// Adds or overwrites the entry for the current key only when Value is connected; the flow
    /// continues either way. Example: with key "mode" and input "fast", HopperParameters["mode"]
    /// becomes "fast".
    /// </summary>
    private void RunAction()
    {
        if (m_StringInput.HasValidConnection())
        {
            string out_string = m_StringInput.GetString();
            NodeTree.ReferenceProvider.HopperParameters[m_KeyString] = out_string;
        }

        Run();
    }

    /// <summary>
    /// Returns the stored value for the key, or an empty string when there is no entry.
    /// </summary>
    private string GetValue()
    {
        if (NodeTree.ReferenceProvider.HopperParameters.TryGetValue(m_KeyString, out string value))
        {
            return value;
        }

        return "";
    }
}
