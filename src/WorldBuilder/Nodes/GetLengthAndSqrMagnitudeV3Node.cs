/*
 * Computes two float outputs from one Vector3 input: its length and its squared length. The static
 * constructor fixes the slot layout, with one Vector3 in and two Floats out. MakeIO binds those
 * slots by index and gives each output its own calculator. Both calculators return 0 when the
 * input has no valid connection.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Nodes.Utils;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    [ComponentCategory("Operations\\Mathematics")]
    public class LengthAndSqrMagnitudeV3Node : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "bfc55086-cbc1-4bf6-b8e6-7b5b324c59e1"; } }
        public static string NODE_CLASS_NAME { get { return "Length/SqrMagnitude (x,y,z)"; } }
        
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private InputBase m_VectorInput;
        private FloatOutput m_LengthOutput;
        private FloatOutput m_MagnitudeOutput;

        /// <summary>
        /// Shared slot layout: in MakeIO, Outputs[0] is length and Outputs[1] is sqrMagnitude, so
        /// reordering the output types here changes which slot each calculator is bound to.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static LengthAndSqrMagnitudeV3Node()
        {
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Vector3
            };
            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Float,
                NodeFactory.VarType.Float
            };
        }

        public LengthAndSqrMagnitudeV3Node(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
        }

        public LengthAndSqrMagnitudeV3Node(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
        }

        protected override void MakeIO()
        {
            m_VectorInput = Inputs[0];
            m_VectorInput.DisplayName = "value";

            m_LengthOutput = Outputs[0] as FloatOutput;
            m_LengthOutput.DisplayName = "length";
            m_LengthOutput.SetGetValueFunc(CalcLength);

            m_MagnitudeOutput = Outputs[1] as FloatOutput;
            m_MagnitudeOutput.DisplayName = "sqrMagnitude";
            m_MagnitudeOutput.SetGetValueFunc(CalcMagnitude);
        }

        /// <summary>
        /// For (1, 2, 2) this gives 3. An unconnected input yields 0 instead of reading whatever
        /// the input would return.
        /// </summary>
        private float CalcLength()
        {
            if (!m_VectorInput.HasValidConnection()) { return 0; }
            return m_VectorInput.GetVector3().magnitude;
        }

        /// <summary>
        /// Same input as CalcLength but without the square root: (1, 2, 2) gives 9. This feeds the
        /// sqrMagnitude output.
        /// </summary>
        private float CalcMagnitude()
        {
            if (!m_VectorInput.HasValidConnection()) { return 0; }
            return m_VectorInput.GetVector3().sqrMagnitude;
        }
    }
}
