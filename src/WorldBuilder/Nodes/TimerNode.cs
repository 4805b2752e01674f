/*
 * Sums frame time into a running total whenever flow reaches the node, and exposes that total as a
 * float output. Both constructors go through AddIO, which adds the trigger and reset flow inputs
 * and then the flow and total outputs, always in the same order. m_Result is written by RunAction
 * and ResetAction and read lazily by the float output.
 */
using System;
using Newtonsoft.Json;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class TimerNode : NodeBase
    {
        public static string NODE_GUID => "4685ffe9-90a8-4d26-8c8b-3054bb0e718a";
        public static string NODE_CLASS_NAME => "Timer";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        private float m_Result;
        private InputBase m_ResetInput;

        public TimerNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid)
        {
            AddIO(
                nodeInstanceGuid,
                Guid.NewGuid(),
                NodeTree.INVALID_GUID,
                Guid.NewGuid(),
                NodeTree.INVALID_GUID,
                Guid.NewGuid(),
                NodeTree.INVALID_GUID,
                Guid.NewGuid(),
                NodeTree.INVALID_GUID
            );
        }
        /// <summary>
        /// Rebuilds the node from a saved entry. Inputs[0]/[1] and Outputs[0]/[1] must be stored in
        /// AddIO's order (flow, reset; flow, total), or connections attach to the wrong ports.
        /// </summary>
        public TimerNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity)
        {
            AddIO(
                nodeFileEntry.Identity,
                nodeFileEntry.Inputs[0].Identity,
                nodeFileEntry.Inputs[0].ConnectionGuid,
                nodeFileEntry.Inputs[1].Identity,
                nodeFileEntry.Inputs[1].ConnectionGuid,
                nodeFileEntry.Outputs[0].Identity,
                nodeFileEntry.Outputs[0].ConnectionGuid,
                nodeFileEntry.Outputs[1].Identity,
                nodeFileEntry.Outputs[1].ConnectionGuid
            );

        }

        private void AddIO(Guid owner, Guid flowInId, Guid flowInConnectId, Guid resetInId, Guid ResetInConnectId, Guid flowOutId, Guid flowOutConnectId, Guid timeTotalOutId, Guid timeTotalConnectionId)
        {

            var inputFlow = new InputBase(NodeTree, owner, flowInId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            inputFlow.OutputReference = flowInConnectId;
            inputFlow.RunAction = RunAction;
            Inputs.Add(inputFlow);

            m_ResetInput = new InputBase(NodeTree, owner, resetInId, "reset", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_ResetInput.OutputReference = ResetInConnectId;
            m_ResetInput.RunAction = ResetAction;
            Inputs.Add(m_ResetInput);


            var outputFlow = new OutputBase(NodeTree, owner, flowOutId, "Start", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            outputFlow.InputReference = flowOutConnectId;
            Outputs.Add(outputFlow);

            // The lambda reads m_Result at query time, so downstream nodes see the current total
            // rather than a value captured here.
            var outputTimeTotal = new FloatOutput(NodeTree, owner, timeTotalOutId, () => m_Result);
            outputTimeTotal.InputReference = timeTotalConnectionId;
            outputTimeTotal.DisplayName = "total Seconds";
            Outputs.Add(outputTimeTotal);

        }

        /// <summary>
        /// Adds Unity's time since the previous frame, not since the previous trigger. Firing on 3
        /// consecutive frames at 60 fps gives about 0.05, and firing 3 times spread over thirty
        /// frames still gives only about 0.05.
        /// </summary>
        public void RunAction()
        {
            m_Result += UnityEngine.Time.deltaTime;
            Run();
        }

        /// <summary>
        /// Clears the total without calling Run, so a reset pulse continues no flow.
        /// </summary>
        private void ResetAction()
        {
            m_Result = 0;
        }


    }
}
