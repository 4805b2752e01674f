/*
 * Provides a graph node that fires its flow output whenever one object signal changes, and exposes
 * that change's old and new object identifiers as two outputs. Both constructors build the same
 * three outputs through MakeIO. MakeIO also subscribes to the signal's OnValueChanged event, and
 * DestroyNode removes that subscription. The change handler stores both values before running the
 * node, so the value outputs report the most recent change. The signal's guid is saved as the
 * node's extra data and read back from the file's string list on load.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Signals;
using Worldbuilder.Nodes.FileIO;

public class ObjectSignalEventNode : NodeBase
{
    public static string NODE_GUID { get { return "ba1602b1-1741-4f05-8852-cc6a7281f220"; } }
    public static string NODE_CLASS_NAME { get { return "Object Signal Event"; } }
    public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
    public override string NodeClassName { get { return NODE_CLASS_NAME; } }
    public static bool IsSearchable { get { return false; } }

    private OutputBase m_FlowOutput;
    private GameObjectOutput m_OldValueOutput;
    private GameObjectOutput m_NewValueOutput;

    private Guid m_VarGuid;

    private ObjectIdentifierData m_OldValue;
    private ObjectIdentifierData m_NewValue;

    public ObjectSignalEventNode(NodeTree nodeTree, Guid varGuid) :
        base(nodeTree, Guid.NewGuid())
    {
        m_VarGuid = varGuid;
        MakeIO(NodeInstanceGuid, varGuid,
            Guid.NewGuid(), NodeTree.INVALID_GUID,
            Guid.NewGuid(), NodeTree.INVALID_GUID,
            Guid.NewGuid(), NodeTree.INVALID_GUID);
    }

    public ObjectSignalEventNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
        base(nodeTree, nodeFileEntry.Identity)
    {
        // If the entry has no stored string, a fixed fallback guid text is parsed instead. MakeIO
        // then throws unless a signal resolves for that guid.
        var varIdStr = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : "00000000-0000-0000-0000-000000000000";

        m_VarGuid = Guid.Parse(varIdStr);
        // Saved outputs are read by position: index 0 is flow, 1 is old value and 2 is new value,
        // matching the order MakeIO adds them. The entry therefore needs at least three outputs.
        MakeIO(nodeFileEntry.Identity, m_VarGuid,
            nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
            nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid,
            nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid);
    }

    private void MakeIO(Guid nodeInstanceGuid, Guid varGuid,
                        Guid flowOutputId, Guid flowOutputRef,
                        Guid oldValueOutputId, Guid oldValueOutputRef,
                        Guid newValueOutputId, Guid newValueOutputRef)
    {
        m_FlowOutput = new OutputBase(NodeTree, nodeInstanceGuid, flowOutputId, "On Value Changed", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_FlowOutput.InputReference = flowOutputRef;
        Outputs.Add(m_FlowOutput);

        // The lambda is evaluated only when the output is read, so it returns whatever value is
        // stored at that moment.
        m_OldValueOutput = new GameObjectOutput(NodeTree, nodeInstanceGuid, oldValueOutputId, () => GetOldValue());
        m_OldValueOutput.InputReference = oldValueOutputRef;
        m_OldValueOutput.DisplayName = "Old Value";
        Outputs.Add(m_OldValueOutput);

        m_NewValueOutput = new GameObjectOutput(NodeTree, nodeInstanceGuid, newValueOutputId, () => GetNewValue());
        m_NewValueOutput.InputReference = newValueOutputRef;
        m_NewValueOutput.DisplayName = "New Value";
        Outputs.Add(m_NewValueOutput);

        // The lookup runs after the outputs are built. If the guid does not resolve to an
        // ObjectSignal, the node is marked invalid and construction fails with an exception.
        var signalObject = SignalsManager.Instance.GetValueByGuid(varGuid) as ObjectSignal;
        if (signalObject != null)
        {
            signalObject.OnValueChanged += OnValueChanged;
        }
        else
        {
            m_IsValid = false;
            throw new Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
        }
    }

    public override bool Validate()
    {
        // Re-resolves the guid on each call and caches the result in m_IsValid.
        var signalObject = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as ObjectSignal;
        m_IsValid = signalObject != null;
        return m_IsValid;
    }

    public override void DestroyNode()
    {
        // The handler is detached only if the signal still resolves.
        if (SignalsManager.Instance.GetValueByGuid(m_VarGuid) is ObjectSignal signalObject)
        {
            signalObject.OnValueChanged -= OnValueChanged;
        }
        base.DestroyNode();
    }

    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
    {
        base.InsertVisual(visualizer, root, position);

        var signalObject = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as ObjectSignal;
        if (signalObject != null)
        {
            // The title follows the signal's name; if the signal no longer resolves, the base
            // title is kept.
            Title = signalObject.Name;
        }
    }

    public void RunAction()
    {
        Run();
    }

    private Guid GetOldValue()
    {
        // Before any change, or when the signal passes null, this yields Guid.Empty.
        return m_OldValue == null ? Guid.Empty : m_OldValue.Guid;
    }

    private Guid GetNewValue()
    {
        return m_NewValue == null ? Guid.Empty : m_NewValue.Guid;
    }

    private void OnValueChanged(ObjectIdentifierData oldValue, ObjectIdentifierData newValue)
    {
        // Both values are stored before RunAction, so outputs evaluated during the run see this
        // change.
        m_OldValue = oldValue;
        m_NewValue = newValue;

        RunAction();
    }

    public override string GetExtraData(NodeFile nodeFile)
    {
        // The constructor that loads from a file reads this string back through ExtraDataStringId.
        return m_VarGuid.ToString();
    }
}
