/*
 * Writes an object into an object signal when its flow input runs. It resolves the object from the
 * Value input, passes it to the ObjectSignal found by the variable guid, and then continues the
 * flow. The Value output hands on the input's object id each time it is read. The signal is looked
 * up once in MakeIO and cached, and a failed lookup aborts construction. Validate does a fresh
 * lookup each time, and the variable guid is saved and restored through the extra-data string, as
 * in the event node.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Signals;
using Worldbuilder.Nodes.FileIO;

public class ObjectSignalNode : NodeBase
{
    public static string NODE_GUID { get { return "638c6d36-4061-441d-a401-c8ef7bd13329"; } }
    public static string NODE_CLASS_NAME { get { return "Object Signal"; } }
    public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
    public override string NodeClassName { get { return NODE_CLASS_NAME; } }
    public static bool IsSearchable { get { return false; } }

    private OutputBase m_FlowOutput;
    private GameObjectOutput m_ObjectOutput;
    private InputBase m_ObjectInput;
    private Guid m_VarGuid;
    /// <summary>
    /// Cached at construction and used by InsertVisual and RunAction; Validate does not read it.
    /// </summary>
    private ObjectSignal m_ObjectSignal;

    /// <summary>
    /// Creates a new node with new identities and no connection references for its two inputs and
    /// two outputs.
    /// </summary>
    public ObjectSignalNode(NodeTree nodeTree, Guid varGuid) :
        base(nodeTree, Guid.NewGuid())
    {
        m_VarGuid = varGuid;
        MakeIO(NodeInstanceGuid, 
            Guid.NewGuid(), NodeTree.INVALID_GUID,
            Guid.NewGuid(), NodeTree.INVALID_GUID,
            Guid.NewGuid(), NodeTree.INVALID_GUID,
            Guid.NewGuid(), NodeTree.INVALID_GUID);
    }

    /// <summary>
    /// Index 0 of each list is the flow port and index 1 the value port, matching the order in
    /// which MakeIO adds them.
    /// </summary>
    public ObjectSignalNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
        base(nodeTree, nodeFileEntry.Identity)
    {
        var varIdStr = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : "00000000-0000-0000-0000-000000000000";
        m_VarGuid = Guid.Parse(varIdStr);

        MakeIO(nodeFileEntry.Identity, 
            nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid,
            nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid,
            nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
            nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid);
    }

    private void MakeIO(Guid nodeInstanceGuid,
                        Guid flowInputId, Guid flowInputRef,
                        Guid objectInputId, Guid objectInputRef,
                        Guid flowOutputId, Guid flowOutputRef,
                        Guid objectOutputId, Guid objectOutputRef)
    {
        var input = new InputBase(NodeTree, nodeInstanceGuid, flowInputId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        input.OutputReference = flowInputRef;
        // Running this flow input is what triggers the signal write.
        input.RunAction = RunAction;
        Inputs.Add(input);

        m_ObjectInput = new InputBase(NodeTree, nodeInstanceGuid, objectInputId, "Value", NodeFactory.VarType.GameObject, SYMBOL_CIRCLE_FILLED);
        m_ObjectInput.OutputReference = objectInputRef;
        Inputs.Add(m_ObjectInput);

        m_FlowOutput = new OutputBase(NodeTree, nodeInstanceGuid, flowOutputId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_FlowOutput.InputReference = flowOutputRef;
        Outputs.Add(m_FlowOutput);

        // The id is read from the input at the moment the output is pulled, so nothing is cached
        // here.
        m_ObjectOutput = new GameObjectOutput(NodeTree, nodeInstanceGuid, objectOutputId, () => m_ObjectInput.GetGameObjectId());
        m_ObjectOutput.InputReference = objectOutputRef;
        m_ObjectOutput.DisplayName = "Value";
        Outputs.Add(m_ObjectOutput);
        
        // The lookup comes after all ports are added, so a failure throws on a node whose ports
        // are already built.
        m_ObjectSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as ObjectSignal;
        if (m_ObjectSignal == null)
        {
            m_IsValid = false;
            throw new Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
        }
    }

    /// <summary>
    /// Checks SignalsManager as it is now, so it can return false even while m_ObjectSignal still
    /// holds the signal cached at construction.
    /// </summary>
    public override bool Validate()
    {
        var signalObject = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as ObjectSignal;
        m_IsValid = signalObject != null;
        return m_IsValid;
    }

    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
    {
        base.InsertVisual(visualizer, root, position);

        
        if (m_ObjectSignal != null)
        {
            Title = m_ObjectSignal.Name;
        }
    }

    public override string GetExtraData(NodeFile nodeFile)
    {
        return m_VarGuid.ToString();
    }

    private void RunAction()
    {
        // The object id from the input is mapped to its identifier data before it is handed to the
        // signal.
        var newValue = ObjectManager.Instance.GetObjectIdentifierData(m_ObjectInput.GetGameObjectId());
        // If no signal is cached, the write is skipped but the flow still continues below.
        m_ObjectSignal?.ChangeValue(newValue);

        Run();
    }
}
