/*
 * Implements a "Delay" node that counts elapsed frame time while its start input keeps being run.
 * On every run it continues the normal flow. Once the accumulated time reaches the duration input,
 * it also fires the "On Delay" output. A reset flow input zeroes the timer, and a float output
 * reports the remaining time. The static type lists fix the slot order that MakeIO indexes into.
 */
using System;
using System.Collections.Generic;
using Worldbuilder.Nodes.FileIO;

using UnityEngine;

using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class DelayNode : NodeBase,INodeBase
    {
        //Fields
        float m_PassedTime;

        //InputBase
        InputBase m_StartInput;
        /// <summary>
        /// Running this input calls ResetTimer.
        /// </summary>
        InputBase m_ResetInput;
        InputBase m_DurationInput;

        //OutputBase
        OutputBase m_FlowOutput;
        /// <summary>
        /// Triggered on every start run once elapsed time is at least the duration, not only the
        /// first time, until a reset.
        /// </summary>
        OutputBase m_OnDelayOutput;
        FloatOutput m_RemainingDurationOutput;

        //Static
        public static string NODE_GUID { get { return "479524f2-0d89-40c5-a5df-d599106d562b"; } }
        public static string NODE_CLASS_NAME { get { return ("Delay"); } }

        static List<NodeFactory.VarType> m_InputTypes;
        static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        /// <summary>
        /// Order here is the slot order: Inputs 0 start, 1 reset, 2 duration; Outputs 0 flow, 1 on
        /// delay, 2 remaining.
        /// </summary>
        static DelayNode()
        {
            List<NodeFactory.VarType> inputTypes = new();
            inputTypes.Add(NodeFactory.VarType.Flow);//start
            inputTypes.Add(NodeFactory.VarType.Flow);//reset
            inputTypes.Add(NodeFactory.VarType.Float);//duration
            m_InputTypes = inputTypes;

            List<NodeFactory.VarType> outputTypes = new();
            outputTypes.Add(NodeFactory.VarType.Flow);//output
            outputTypes.Add(NodeFactory.VarType.Flow);//on delay
            outputTypes.Add(NodeFactory.VarType.Float);//remaining duration
            m_OutputTypes = outputTypes;
        }

        public override Guid NodeClassGuid
        {
            get
            {
                return Guid.Parse(NODE_GUID);
            }
        }

        public override string NodeClassName
        {
            get
            {
                return NODE_CLASS_NAME;
            }
        }

        //Use internal
        public DelayNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {

        }

        //Use when deserializing
        public DelayNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) 
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry,m_InputTypes,m_OutputTypes)
        {
        }

        /// <summary>
        /// Wires behaviour onto slots by index, so these indexes must stay in step with the static
        /// type lists.
        /// </summary>
        protected override void MakeIO()
        {
            m_StartInput = Inputs[0];
            m_StartInput.RunAction = RunAction;

            m_ResetInput = Inputs[1];
            m_ResetInput.DisplayName = "Reset";
            m_ResetInput.RunAction = ResetTimer;

            m_DurationInput = Inputs[2];
            m_DurationInput.DisplayName = "duration";

            m_OnDelayOutput = Outputs[1];
            m_OnDelayOutput.DisplayName = "On Delay";

            // The cast assumes the slot for a Float output type is a FloatOutput; remaining time
            // is computed lazily via CalcRemaining.
            m_RemainingDurationOutput = Outputs[2] as FloatOutput;
            m_RemainingDurationOutput.DisplayName = "remaining";
            m_RemainingDurationOutput.SetGetValueFunc(CalcRemaining);
        }

        /// <summary>
        /// Time grows by one frame's deltaTime per call, so the start input must be run each frame.
        /// For example, with a duration of 2 and a deltaTime of 0.02, On Delay first fires on the
        /// 100th call.
        /// </summary>
        public void RunAction()
        {
            m_PassedTime += Time.deltaTime;

            Run();

            if (m_PassedTime >= m_DurationInput.GetFloat() && m_OnDelayOutput.InputReference != NodeTree.INVALID_GUID)
            {
                NodeTree.Inputs[m_OnDelayOutput.InputReference].ExcuteRunAction();
            }
        }

        void ResetTimer()
        {
            m_PassedTime = 0;
        }

        /// <summary>
        /// Clamped to the range 0 to duration. For a duration of 2, elapsed 0.5 gives 1.5 and
        /// elapsed 3 gives 0.
        /// </summary>
        float CalcRemaining()
        {
            float remain = Mathf.Clamp(m_DurationInput.GetFloat() - m_PassedTime, 0, m_DurationInput.GetFloat());
            return remain;
        }

    }
}
