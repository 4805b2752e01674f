/*
 * Implements an "If" node that routes flow by a boolean. A flow input runs RunAction, which reads
 * the condition input and runs the input linked to either the "true" or the "false" output. MakeIO
 * builds the four slots in a fixed order. The creating constructor fills them with new ids and
 * empty links; the deserializing one fills them from the saved entry's slots by position.
 */
using System;

using Worldbuilder.Nodes.FileIO;

using UnityEngine.UIElements;

using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class IfNode: NodeBase,INodeBase
    {
        InputBase m_BoolInput;
        OutputBase m_IfTrueOutput;
        OutputBase m_IfFalseOutput;

        //Static
        public static string NODE_GUID { get { return "724156c8-3521-49f3-ab62-2db197ed6660"; } }
        public static string NODE_CLASS_NAME { get { return ("If"); } }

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

        //use when creating
        public IfNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            // Arguments pair each slot id with its link; INVALID_GUID leaves the slot unconnected.
            MakeIO(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID,Guid.NewGuid(),NodeTree.INVALID_GUID);
        }

        //Use when deserializing
        public IfNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // Relies on the saved order: Inputs 0 flow, 1 condition; Outputs 0 true, 1 false.
            MakeIO(nodeFileEntry.Identity, 
                nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid,
                nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid,
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid
                );
        }

        /// <summary>
        /// Adds slots in the order the deserializing constructor reads them back, so the two must
        /// change together.
        /// </summary>
        void MakeIO(Guid nodeInstanceGuid,
            Guid flowInputId,Guid flowInputRef,
            Guid boolInputId,Guid boolInputRef,
            Guid ifTrueOutputId,Guid ifTrueOutRef,
            Guid ifFalseOutputId,Guid ifFalseOutputRef)
        {
            InputBase flowInput = new(NodeTree, nodeInstanceGuid, flowInputId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            flowInput.OutputReference = flowInputRef;
            flowInput.RunAction = RunAction;
            Inputs.Add(flowInput);

            m_BoolInput = new(NodeTree, nodeInstanceGuid, boolInputId, "condition", NodeFactory.VarType.Bool, SYMBOL_CIRCLE_FILLED);
            m_BoolInput.OutputReference = boolInputRef;
            Inputs.Add(m_BoolInput);

            m_IfTrueOutput = new(NodeTree, nodeInstanceGuid, ifTrueOutputId, "true", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_IfTrueOutput.InputReference = ifTrueOutRef;
            Outputs.Add(m_IfTrueOutput);

            m_IfFalseOutput = new(NodeTree, nodeInstanceGuid, ifFalseOutputId, "false", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_IfFalseOutput.InputReference = ifFalseOutputRef;
            Outputs.Add(m_IfFalseOutput);
        }
        /// <summary>
        /// Flow goes to at most one branch. When the chosen output is unlinked or its input is not
        /// found, nothing further runs, and Run is not called.
        /// </summary>
        public void RunAction()
        {
            bool condition = m_BoolInput.GetBool();

            if(condition == true && m_IfTrueOutput.InputReference != NodeTree.INVALID_GUID)
            {
                var input = NodeTree.Inputs[m_IfTrueOutput.InputReference];
                if (input != null)
                {
                    input.ExcuteRunAction();
                    return;
                }

            }
            else if(condition == false && m_IfFalseOutput.InputReference != NodeTree.INVALID_GUID)
            {
                var input = NodeTree.Inputs[m_IfFalseOutput.InputReference];
                if (input != null)
                {
                    input.ExcuteRunAction();
                    return;
                }

            }

        }
    }
}
