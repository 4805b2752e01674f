/*
 * Exposes the head pose of the rig held by the tree's reference provider as three Vector3 outputs:
 * position, rotation and gaze direction. Both constructors mark the node as getter-only and then
 * call Initialize. One gives it fresh output ids and no connections; the other uses ids and
 * connection targets read from a saved file entry. Each output is handed a method that queries the
 * rig and falls back to Vector3.zero when there is none.
 */
using System;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Head node; gets the position and rotation of the head.
    /// </summary>
    public class HeadNode : NodeBase
    {
        private Vector3Output m_PositionOutput;
        private Vector3Output m_RotationOutput;
        private Vector3Output m_DirectionOutput;

        public static string NODE_GUID
        {
            get { return "66ee6931-a74e-483e-9d96-e77b79a8632f"; }
        }

        public static string NODE_CLASS_NAME
        {
            get { return "Head"; }
        }

        public override Guid NodeClassGuid
        {
            // Parsed again from the string on every read.
            get { return Guid.Parse(NODE_GUID); } 
        }

        public override string NodeClassName
        {
            get { return NODE_CLASS_NAME; }
        }

        public HeadNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = VarMode.getter;
            // A new node gets a fresh id for each output and INVALID_GUID as each connection
            // target, meaning nothing is wired yet.
            Initialize(nodeInstanceGuid,
                 Guid.NewGuid(), NodeTree.INVALID_GUID, 
                 Guid.NewGuid(), NodeTree.INVALID_GUID,
                 Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public HeadNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = VarMode.getter;
            // Saved outputs are read by index: 0 is position, 1 rotation and 2 gaze direction, the
            // same order in which Initialize adds them to Outputs. The entry must therefore hold
            // at least three outputs.
            Initialize(nodeFileEntry.Identity,
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid,
                nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid);
        }

        private void Initialize(Guid nodeInstanceGuid,
            Guid positionOutputId, Guid positionOutputRef, 
            Guid rotationOutputId, Guid rotationOutputRef,
            Guid directionOutputId, Guid directionOutputRef)
        {
            m_PositionOutput = new Vector3Output(NodeTree, nodeInstanceGuid,
                positionOutputId,
                GetPosition);
            m_PositionOutput.InputReference = positionOutputRef;
            Outputs.Add(m_PositionOutput);

            m_RotationOutput = new Vector3Output(NodeTree, nodeInstanceGuid,
                rotationOutputId,
                GetRotation);
            m_RotationOutput.InputReference = rotationOutputRef;
            Outputs.Add(m_RotationOutput);

            m_DirectionOutput = new Vector3Output(NodeTree, nodeInstanceGuid,
                directionOutputId,
                GetGazeDirection);
            m_DirectionOutput.InputReference = directionOutputRef;
            Outputs.Add(m_DirectionOutput);

            // Names are set only after all three outputs exist, which is why each one is kept in
            // its own field as well as in Outputs.
            m_PositionOutput.DisplayName = "position";
            m_RotationOutput.DisplayName = "rotation";
            m_DirectionOutput.DisplayName = "gaze direction";

            // The title is fixed for this node type.
            CanEditTitle = false;
        }

        private Vector3 GetPosition()
        {
            // Checked on every call because the rig can be absent; the output then reads
            // Vector3.zero instead of failing.
            if (NodeTree.ReferenceProvider.HopperReference.Rig != null)
            {
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetHeadPosition();
            }
            return Vector3.zero;
        }

        private Vector3 GetRotation()
        {
            // Same fallback as GetPosition: no rig gives a zero rotation.
            if (NodeTree.ReferenceProvider.HopperReference.Rig != null)
            {
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetHeadRotation();
            }
            return Vector3.zero;
        }

        private Vector3 GetGazeDirection()
        {
            // Same fallback again: no rig gives a zero gaze vector.
            if (NodeTree.ReferenceProvider.HopperReference.Rig != null)
            {
                return NodeTree.ReferenceProvider.HopperReference.Rig.GetGazeDirection();
            }
            return Vector3.zero;
        }
    }
}
