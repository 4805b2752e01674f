/*
 * Makes a graph node that writes to a float signal and exposes its current value. The base class
 * builds the ports from the static type lists, and MakeIO picks them up by index. A flow arriving
 * at the Set input pushes the float input into the signal and then continues the flow. The Value
 * output reads the cached signal each time it is asked. The signal is found by guid once, at
 * construction, and construction throws if the guid resolves to no float signal.
 */
using System;
using System.Collections.Generic;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Serialization;
using WorldBuilder.Signals;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes
{
    public class FloatSignalNode : NodeBase, INodeBase
    {
        /// <summary>
        /// This list is shared by every instance, and its order fixes the port indices that MakeIO
        /// reads: 0 is flow, 1 is float.
        /// </summary>
        static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>
        {
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.Float
        };

        static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>
        {
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.Float
        };

        public static string NODE_GUID => "58703b0a-6a45-4f9b-aeb1-9cd8612c5762";
        public static string NODE_CLASS_NAME => "Float Signal";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;
        public static bool IsSearchable => false;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        InputBase m_FlowInput;
        InputBase m_FloatInput;

        OutputBase m_FlowOutput;
        FloatOutput m_FloatOutput;

        Guid m_VarGuid;

        FloatSignal m_FloatSignal;

        /// <summary>
        /// The base call builds the ports, then FindSignal caches the signal or throws.
        /// </summary>
        public FloatSignalNode(NodeTree nodeTree, Guid varGuid) : base(nodeTree, Guid.NewGuid(), null, m_InputTypes, m_OutputTypes)
        {
            m_VarGuid = varGuid;
            FindSignal();
        }

        public FloatSignalNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) 
        {
            string varGuidString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : "00000000-0000-0000-0000-000000000000";
            m_VarGuid = Guid.Parse(varGuidString);

            FindSignal();
        }

        /// <summary>
        /// This assumes the base class has already built Inputs and Outputs from m_InputTypes and
        /// m_OutputTypes.
        /// </summary>
        protected override void MakeIO()
        {
            m_FlowInput = Inputs[0];
            m_FlowInput.DisplayName = "Set";
            // The flow input calls this node's RunAction, so a flow arriving at Set performs the
            // write.
            m_FlowInput.RunAction = RunAction;

            m_FloatInput = Inputs[1];
            m_FloatInput.DisplayName = "value";

            m_FlowOutput = Outputs[0];

            m_FloatOutput = Outputs[1] as FloatOutput;
            m_FloatOutput.DisplayName = "Value";
            // The output reads the value through GetValue, so it shows the signal's live value
            // rather than a copy.
            m_FloatOutput.SetGetValueFunc(GetValue);
        }

        void FindSignal()
        {
            m_FloatSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as FloatSignal;
            if (m_FloatSignal == null)
            {
                m_IsValid = false;
                throw new Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
            }
        }

        public override bool Validate()
        {
            // The result is used only for m_IsValid; m_FloatSignal keeps the signal cached at
            // construction.
            FloatSignal signal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as FloatSignal;
            m_IsValid = signal != null;
            return m_IsValid;
        }


        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);

            if (m_FloatSignal != null)
            {
                Title = m_FloatSignal.Name;
            }
        }


        public override string GetExtraData(NodeFile nodeFile)
        {
            return m_VarGuid.ToString();
        }

        void RunAction()
        {
            // With no cached signal the write is skipped, but Run still continues the flow.
            m_FloatSignal?.ChangeValue(m_FloatInput.GetFloat());

            Run();
        }

        /// <summary>
        /// The manager lookup is checked first and the cached reference second; either failing logs
        /// an error and yields 0. If the guid has left the manager, 0 is returned even though the
        /// signal is still cached.
        /// </summary>
        float GetValue()
        {
            if (SignalsManager.Instance.GetValueByGuid(m_VarGuid) == null)
            {
                Debug.LogError(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
                return 0;
            }

            if (m_FloatSignal == null)
            {
                Debug.LogError("m_FloatSignal is null.");
                return 0;
            }

            return m_FloatSignal.Value;
        }
    }
}
