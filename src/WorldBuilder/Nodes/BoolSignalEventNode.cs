/*
 * An event node that triggers its flow output when a given bool signal changes, and offers that
 * change's previous and new values as two bool outputs. Both constructors work out the signal guid
 * and output guids, either fresh or from a saved file entry, and pass them to MakeIO. MakeIO
 * builds the three outputs and subscribes OnValueChanged to the signal. The handler stores both
 * values before running, so the value outputs read them through their getters. DestroyNode
 * unsubscribes, and GetExtraData returns the signal guid as the node's extra data.
 */
using System;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes
{
    public class BoolSignalEventNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "c6eae7fa-1bd8-44c1-a64d-7acf9c484950"; } }
        public static string NODE_CLASS_NAME { get { return "Bool Signal Event"; } }

        private IO.OutputBase m_FlowOutput;
        private IO.BoolOutput m_OldValueOutput;
        private IO.BoolOutput m_NewValueOutput;

        private Guid m_VarGuid;
        private bool m_OldValue;
        private bool m_NewValue;
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static bool IsSearchable { get { return false; } }
        /// <summary>
        /// Builds a new node for the signal varGuid with a fresh instance guid. Each output gets a
        /// new guid and NodeTree.INVALID_GUID as its input reference.
        /// </summary>
        public BoolSignalEventNode(NodeTree nodeTree, Guid varGuid) : base(nodeTree, Guid.NewGuid())
        {
            m_VarGuid = varGuid;
            MakeIO(
                NodeInstanceGuid,
                varGuid,
                Guid.NewGuid(),
                NodeTree.INVALID_GUID,
                Guid.NewGuid(),
                NodeTree.INVALID_GUID,
                Guid.NewGuid(),
                NodeTree.INVALID_GUID);
        }

        public BoolSignalEventNode(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // When the entry has no extra data string (ExtraDataStringId is INVALID_GUID), the
            // text of Guid.Empty is used, so m_VarGuid becomes Guid.Empty.
            var varGuidString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : Guid.Empty.ToString();
            m_VarGuid = Guid.Parse(varGuidString);
            // Expects at least three saved outputs, in the same order MakeIO adds them: flow at 0,
            // old value at 1, new value at 2.
            MakeIO(
                nodeFileEntry.Identity,
                m_VarGuid,
                nodeFileEntry.Outputs[0].Identity,
                nodeFileEntry.Outputs[0].ConnectionGuid, 
                nodeFileEntry.Outputs[1].Identity, 
                nodeFileEntry.Outputs[1].ConnectionGuid,
                nodeFileEntry.Outputs[2].Identity,
                nodeFileEntry.Outputs[2].ConnectionGuid);
        }
        private void MakeIO(Guid nodeInstanceGuid,
            Guid varGuid, 
            Guid flowOutputId, 
            Guid flowOutputRef, 
            Guid oldValueOutputId, 
            Guid oldValueOutputRef, 
            Guid newValueOutputId, 
            Guid newValueOutputRef)
        {
            m_FlowOutput = new IO.OutputBase(NodeTree, nodeInstanceGuid, flowOutputId, "On Value Changed", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = flowOutputRef;
            Outputs.Add(m_FlowOutput);

            // The output takes GetOldValue as a getter, so it reports whatever the last change
            // stored. Before any change, both value outputs read false, the field default.
            m_OldValueOutput = new IO.BoolOutput(NodeTree, nodeInstanceGuid, oldValueOutputId, GetOldValue, false, "Boolean");
            m_OldValueOutput.InputReference = oldValueOutputRef;
            m_OldValueOutput.DisplayName = "Old Value";
            Outputs.Add(m_OldValueOutput);


            m_NewValueOutput = new IO.BoolOutput(NodeTree, nodeInstanceGuid, newValueOutputId, GetNewValue, false, "Boolean");
            m_NewValueOutput.InputReference = newValueOutputRef;
            m_NewValueOutput.DisplayName = "New Value";
            Outputs.Add(m_NewValueOutput);

            // Subscribe
            var boolSignal = Signals.SignalsManager.Instance.GetValueByGuid(varGuid) as Signals.BoolSignal;
            // If the guid does not resolve to a BoolSignal, the node is marked invalid and
            // construction throws, after the three outputs have already been added.
            if (boolSignal != null)
            {
                boolSignal.OnValueChanged += OnValueChanged;
            }
            else
            {
                m_IsValid = false;
                throw new Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
            }                        
        }

        /// <summary>
        /// Repeats the signal lookup when called, and keeps the result in m_IsValid as well as
        /// returning it.
        /// </summary>
        public override bool Validate()
        {
            var signal = Signals.SignalsManager.Instance.GetValueByGuid(m_VarGuid) as Signals.BoolSignal;
            m_IsValid = (signal != null);
            return m_IsValid;
        }

        public override void DestroyNode()
        {
            // Unsubscribes only if the guid still resolves to a BoolSignal; otherwise it goes
            // straight to the base teardown.
            if (Signals.SignalsManager.Instance.GetValueByGuid(m_VarGuid) is Signals.BoolSignal signal)
            {
                signal.OnValueChanged -= OnValueChanged;
            }
            base.DestroyNode();
        }

        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, UnityEngine.Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);

            // The title is set to the signal's name only when the lookup succeeds; otherwise the
            // title set by the base stays.
            var signal = Signals.SignalsManager.Instance.GetValueByGuid(m_VarGuid) as Signals.BoolSignal;
            if (signal != null)
            {
                Title = signal.Name;
            }
        }

        /// <summary>
        /// Both values are stored before RunAction, so nodes that read Old Value or New Value
        /// during the run get this change's values.
        /// </summary>
        private void OnValueChanged(bool oldValue, bool newValue)
        {
            m_OldValue = oldValue;
            m_NewValue = newValue;

            RunAction();
        }
 
        public void RunAction()
        {
            Run();
        }

        private bool GetOldValue()
        {
            return m_OldValue;
        }

        private bool GetNewValue()
        {
            return m_NewValue;
        }

        /// <summary>
        /// Returns the signal guid as text, which the file constructor reads back through
        /// ExtraDataStringId and parses.
        /// </summary>
        public override String GetExtraData(Worldbuilder.Nodes.FileIO.NodeFile nodeFile)
        {
            return m_VarGuid.ToString();
        }
    }
}
