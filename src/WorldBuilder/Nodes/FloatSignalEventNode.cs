/*
 * A graph node that follows a float signal, looked up by guid in the signals manager, and runs its
 * flow each time that signal reports a change. Both constructors go through MakeIO, which adds
 * three outputs in a fixed order: flow, old value, new value. The file-loading constructor reads
 * saved outputs back by index 0 to 2, so that order must not change. The two float outputs read
 * the stored fields through getters, so downstream nodes see the pair from the latest change.
 */
using System;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Signals;
using UnityEngine.UIElements;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    public class FloatSignalEventNode : NodeBase, INodeBase
    {
        public static string NODE_GUID => "1664cfc9-0c43-4d45-99f1-9aef1c46a61a";
        public static string NODE_CLASS_NAME => "Float Signal Event";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;
        public static bool IsSearchable => false;

        OutputBase m_FlowOutput;
        FloatOutput m_OldValueOutput;
        FloatOutput m_NewValueOutput;

        Guid m_VarGuid;

        float m_OldValue;
        float m_NewValue;



        public FloatSignalEventNode(NodeTree nodeTree, Guid varGuid) : base(nodeTree, Guid.NewGuid())
        {
            m_VarGuid = varGuid;
            // Each output gets a fresh id and INVALID_GUID as its reference.
            MakeIO(NodeInstanceGuid, varGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public FloatSignalEventNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // ExtraDataStringId indexes the file's string list, which holds the text written by
            // GetExtraData; when the id is INVALID_GUID, a fixed guid string is used instead.
            string varGuidString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : "00000000-0000-0000-0000-000000000000";
            m_VarGuid = Guid.Parse(varGuidString);

            MakeIO(nodeFileEntry.Identity, m_VarGuid, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid, nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid, nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid);
        }

        void MakeIO(Guid nodeInstanceGuid, Guid varGuid, Guid flowOutputId, Guid flowOutputRef, Guid oldValueOutputId, Guid oldValueOutputRef, Guid newValueOutputId, Guid newValueOutputRef)
        {
            m_FlowOutput = new OutputBase(NodeTree, nodeInstanceGuid, flowOutputId, "On Value Changed", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = flowOutputRef;
            Outputs.Add(m_FlowOutput);

            m_OldValueOutput = new FloatOutput(NodeTree, nodeInstanceGuid, oldValueOutputId, GetOldValue, false);
            m_OldValueOutput.InputReference = oldValueOutputRef;
            m_OldValueOutput.DisplayName = "Old Value";
            Outputs.Add(m_OldValueOutput);

            m_NewValueOutput = new FloatOutput(NodeTree, nodeInstanceGuid, newValueOutputId, GetNewValue, false);
            m_NewValueOutput.InputReference = newValueOutputRef;
            m_NewValueOutput.DisplayName = "New Value";
            Outputs.Add(m_NewValueOutput);

            // The `as` cast yields null both when nothing is registered under the guid and when
            // the value is not a FloatSignal. In either case the node is marked invalid and the
            // constructor throws, after the three outputs have already been added.
            FloatSignal signal = SignalsManager.Instance.GetValueByGuid(varGuid) as FloatSignal;
            
            if(signal != null)
            {
                // This subscription is what makes the node fire; DestroyNode removes the same
                // handler.
                signal.OnValueChanged += OnValueChanged;
            }
            else
            {
                m_IsValid = false;
                throw new Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
            }
        }

        public override bool Validate()
        {
            // The signal is looked up again on every call, so removing it later makes the node
            // invalid.
            FloatSignal signal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as FloatSignal;
            m_IsValid = signal != null;
            return m_IsValid;
        }

        public override void DestroyNode()
        {
            // If the guid no longer resolves to a FloatSignal, nothing is unsubscribed, but base
            // teardown still runs.
            if (SignalsManager.Instance.GetValueByGuid(m_VarGuid) is FloatSignal signal)
            {
                signal.OnValueChanged -= OnValueChanged;
            }
            base.DestroyNode();
        }

        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);

            FloatSignal floatSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as FloatSignal;
            if (floatSignal != null)
            {
                // When no signal is found, the title stays as the base visual set it.
                Title = floatSignal.Name;
            }

        }

        public void RunAction()
        {
            Run();
        }

        float GetOldValue()
        {
            return m_OldValue;
        }

        float GetNewValue()
        {
            return m_NewValue;
        }

        void OnValueChanged(float oldValue, float newValue)
        {
            // The values are stored before Run, so outputs read during that run return this
            // change's pair: a change from 1.5 to 2.0 gives Old Value 1.5 and New Value 2.0.
            m_OldValue = oldValue;
            m_NewValue = newValue;

            RunAction();
        }


        public override string GetExtraData(NodeFile nodeFile)
        {
            // Saved as the node's extra data string, which the file constructor parses back into
            // m_VarGuid.
            return m_VarGuid.ToString();
        }

    }
}
