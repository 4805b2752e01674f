/*
 * Reads the rig's position and forward direction as Vector3 outputs and, when flow arrives, moves
 * the avatar using values taken from its Vector3 inputs. It has a flow input, a position input and
 * a forward input, plus a flow output and the two Vector3 outputs. Both constructors build these
 * through Initialize, either with fresh ids or with ids and connections from a saved entry. Inputs
 * left unconnected keep the rig's current value, so wiring only one of them changes just that part
 * of the pose.
 */
using System;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Graphview;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Rig node; gets and sets the position and forward direction of the rig.
    /// </summary>
    public class RigNode : NodeBase
    {
        private OutputBase m_FlowOutput;
        private Vector3Output m_PositionOutput;
        private Vector3Output m_ForwardDirectionOutput;

        private InputBase m_FlowInput;
        private InputBase m_PositionInput;
        private InputBase m_ForwardDirectionInput;

        public static string NODE_GUID
        {
            get { return "b1462c1a-67aa-44e7-a972-d69725d44750"; }
        }

        public static string NODE_CLASS_NAME
        {
            get { return "Rig"; }
        }

        public override Guid NodeClassGuid
        {
            get { return Guid.Parse(NODE_GUID); }
        }

        public override string NodeClassName
        {
            get { return NODE_CLASS_NAME; }
        }

        public RigNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            // Flags are combined, so the node counts as both a setter and a getter.
            VariableMode = VarMode.setter | VarMode.getter;
            // Arguments come in pairs of id and connection target, three inputs then three
            // outputs; a new node starts with every connection set to INVALID_GUID.
            Initialize(nodeInstanceGuid,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public RigNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = VarMode.setter | VarMode.getter;
            // Saved inputs and outputs are read by index: flow first, then position, then forward
            // direction, matching the order in which Initialize adds them. Each list must have at
            // least three entries.
            Initialize(nodeFileEntry.Identity,
                nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid,
                nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid,
                nodeFileEntry.Inputs[2].Identity, nodeFileEntry.Inputs[2].ConnectionGuid,
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid,
                nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid);
        }

        private void Initialize(Guid nodeInstanceGuid,
            Guid flowInputId, Guid flowInputRef,
            Guid positionInputId, Guid positionInputRef,
            Guid forwardDirectionInputId, Guid forwardDirectionInputRef,
            Guid flowOutputId, Guid flowOutputRef,
            Guid positionOutputId, Guid positionOutputRef,
            Guid forwardDirectionOutputId, Guid forwardDirectionOutputRef)
        {
            m_FlowInput = new InputBase(NodeTree, nodeInstanceGuid, flowInputId, "",
                NodeFactory.VarType.Flow, SYMBOL_FLOW);
            // RunAction is attached as the handler for this flow input.
            m_FlowInput.RunAction = RunAction;
            m_FlowInput.OutputReference = flowInputRef;
            Inputs.Add(m_FlowInput);

            m_PositionInput = new InputBase(NodeTree, nodeInstanceGuid, positionInputId, "",
                NodeFactory.VarType.Vector3, SYMBOL_CIRCLE_FILLED);
            m_PositionInput.OutputReference = positionInputRef;
            Inputs.Add(m_PositionInput);
            m_ForwardDirectionInput = new InputBase(NodeTree, nodeInstanceGuid, forwardDirectionInputId, "",
                NodeFactory.VarType.Vector3, SYMBOL_CIRCLE_FILLED);
            m_ForwardDirectionInput.OutputReference = forwardDirectionInputRef;
            Inputs.Add(m_ForwardDirectionInput);

            // The flow output gets no value method or display name, unlike the two Vector3
            // outputs.
            m_FlowOutput = new OutputBase(NodeTree, nodeInstanceGuid, flowOutputId, "",
                NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = flowOutputRef;
            Outputs.Add(m_FlowOutput);
            m_PositionOutput = new Vector3Output(NodeTree, nodeInstanceGuid, positionOutputId, GetPosition);
            m_PositionOutput.InputReference = positionOutputRef;
            Outputs.Add(m_PositionOutput);
            m_ForwardDirectionOutput = new Vector3Output(NodeTree, nodeInstanceGuid,
                forwardDirectionOutputId,
                GetForward);
            m_ForwardDirectionOutput.InputReference = forwardDirectionOutputRef;
            Outputs.Add(m_ForwardDirectionOutput);

            m_PositionOutput.DisplayName = "position";
            m_ForwardDirectionOutput.DisplayName = "forward direction";

            CanEditTitle = false;
        }

        private Vector3 GetPosition()
        {
            // Without a rig this output reads Vector3.zero.
            if (NodeTree.ReferenceProvider.HopperReference.Rig != null)
            {
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetPosition();
            }
            return Vector3.zero;
        }

        private Vector3 GetForward()
        {
            // Same fallback for the forward direction when no rig is present.
            if (NodeTree.ReferenceProvider.HopperReference.Rig != null)
            {
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetForward();
            }
            return Vector3.zero;
        }

        private void RunAction()
        {
            // With no rig the action stops here, so the avatar does not move and Run is never
            // called.
            if (NodeTree.ReferenceProvider.HopperReference.Rig == null)
            {
                return;
            }

            // Start from the current pose so an unconnected input leaves that part unchanged.
            Vector3 position = GetPosition();
            Vector3 forward = GetForward();
            if (m_PositionInput.HasValidConnection())
            {
                // The connected output is looked up by id in the table CompileIO fills, so the
                // tree must have compiled its IO after the connection was made; that output's
                // current Vector3Value is read.
                position = (NodeTree.FindOutput(m_PositionInput.OutputReference) as Vector3Output).Vector3Value;
            }
            if (m_ForwardDirectionInput.HasValidConnection())
            {
                forward = (NodeTree.FindOutput(m_ForwardDirectionInput.OutputReference) as Vector3Output).Vector3Value;
            }
            // Position and forward are applied together in one call, and Run follows only after
            // the avatar has been moved.
            NodeTree.ReferenceProvider.HopperReference.Rig.SetAvatarPosition(position, forward);
            Run();
        }
    }
}
