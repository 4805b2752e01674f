/*
 * When its Set Text flow input fires, the node writes the Text input's string into the
 * TextObjectData component of the object on the Text Object input, then fires its Start output.
 * Both constructors pass pin ids to MakeIO, and the order in which MakeIO adds pins is the index
 * order the file constructor reads.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes;
using UnityEngine.UIElements;

public class TextDisplayNode : NodeBase
{
    InputBase m_FlowIn;

    InputBase m_GameObjectIn;
    InputBase m_TextInputIn;

    public static string NODE_GUID { get { return "e7d40495-2d59-4b71-9f73-3b71480c3953"; } }
    public static string NODE_CLASS_NAME { get { return "Display Text"; } }

    public override System.Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
    public override string NodeClassName { get { return NODE_CLASS_NAME; } }

    public TextDisplayNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
    {
        VariableMode = VarMode.getter;

        #region Instantiate 
        // A new node gives each pin a fresh id and no connection.
        Guid NODF_ID = nodeInstanceGuid;
        Guid F_ID = Guid.NewGuid();
        Guid F_REF = INVALID_GUID;
        Guid G_ID = Guid.NewGuid();
        Guid G_REF = INVALID_GUID;
        Guid T_ID = Guid.NewGuid();
        Guid T_REF = INVALID_GUID;
        Guid FO_ID = Guid.NewGuid();
        Guid FO_REF = INVALID_GUID;

        MakeIO(NODF_ID, F_ID, F_REF, G_ID, G_REF, T_ID, T_REF, FO_ID, FO_REF);
        #endregion
    }

    public TextDisplayNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
    {
        // Inputs 0 to 2 are Set Text, Text Object and Text, and output 0 is Start.
        MakeIO(nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid, nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid, nodeFileEntry.Inputs[2].Identity, nodeFileEntry.Inputs[2].ConnectionGuid, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid);
    }

    void MakeIO(Guid ownerId, Guid flowInId, Guid flowInRef, Guid goInputId, Guid goInputRef, Guid textInputId, Guid textInputRef, Guid flowOutId, Guid flowOutRef)
    {
        m_FlowIn = new InputBase(NodeTree, ownerId, flowInId, "Set Text", NodeFactory.VarType.Flow, NodeBase.SYMBOL_FLOW);
        m_FlowIn.OutputReference = flowInRef;
        m_FlowIn.RunAction = SetText;
        Inputs.Add(m_FlowIn);

        m_GameObjectIn = new InputBase(NodeTree, ownerId, goInputId, "Text Object", NodeFactory.VarType.GameObject, SYMBOL_CIRCLE_FILLED);
        m_GameObjectIn.OutputReference = goInputRef;
        Inputs.Add(m_GameObjectIn);

        m_TextInputIn = new InputBase(NodeTree, ownerId, textInputId, "Text", NodeFactory.VarType.String, SYMBOL_CIRCLE_FILLED);
        m_TextInputIn.OutputReference = textInputRef;
        // Text also accepts float and int connections, which SetText reads through GetString.
        m_TextInputIn.CompatibleTypes = new() { NodeFactory.VarType.Float, NodeFactory.VarType.Int };
        Inputs.Add(m_TextInputIn);

        var flowOut = new OutputBase(NodeTree, ownerId, flowOutId, "Start", NodeFactory.VarType.Flow, NodeBase.SYMBOL_FLOW);
        flowOut.InputReference = flowOutRef;
        Outputs.Add(flowOut);
    }

    /// <summary>
    /// Stops without firing Start when the object has no TextObjectData or the text is null. Only a
    /// successful SetText continues the flow.
    /// </summary>
    private void SetText()
    {
        TextObjectData textData = GetTextData();
        if(textData == null)
        {
            return;
        }

        string str = m_TextInputIn.GetString();

        if(str == null)
        {
            return;
        }

        textData.SetText(str);

        Run();
    }

    /// <summary>
    /// Resolves the Text Object input through ObjectManager on each call and returns its
    /// TextObjectData, or null if the object or component is missing.
    /// </summary>
    private TextObjectData GetTextData()
    {
        GameObject go = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectIn.GetGameObjectId())?.gameObject;

        if (go != null)
        {
            return go.GetComponent<TextObjectData>();
        }

        return null;
    }
}
