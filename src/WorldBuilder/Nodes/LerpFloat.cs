/*
 * Linearly interpolates between two float inputs, x and y, by a third input, t. MakeIO registers
 * Calc on the single float output. Calc reads all three inputs each time it runs and clamps t to
 * the range 0 to 1 first, so a t outside that range cannot push the result past x or y.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    [ComponentCategory("Operations\\Mathematics")]
    public class LerpFloat : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "228adec7-fc5e-48c6-b1fb-587bbb8711f6"; } }
        public static string NODE_CLASS_NAME { get { return "Lerp (x,y,t)"; } }
        
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private InputBase m_ValueA;
        private InputBase m_ValueB;
        private InputBase m_Scalar;

        private FloatOutput m_ResultOutput;

        /// <summary>
        /// Three Float inputs in the order x, y, t, matching Inputs[0], Inputs[1] and Inputs[2] in
        /// MakeIO.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static LerpFloat()
        {
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Float,
                NodeFactory.VarType.Float,
                NodeFactory.VarType.Float
            };
            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Float
            };
        }

        public LerpFloat(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
        }

        public LerpFloat(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
        }

        protected override void MakeIO()
        {
            m_ValueA = Inputs[0];
            m_ValueA.DisplayName = "x";
            m_ValueB = Inputs[1];
            m_ValueB.DisplayName = "y";
            m_Scalar = Inputs[2];
            m_Scalar.DisplayName = "t";

            // The as-cast needs a FloatOutput at index 0. Anything else leaves null, and the next
            // line throws.
            m_ResultOutput = Outputs[0] as FloatOutput;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        private float Calc()
        {
            // With x = 2 and y = 10: t = 0.25 gives 4, t = 1.5 is treated as 1 and gives 10, and t
            // = -1 is treated as 0 and gives 2.
            float scalar = Math.Clamp(m_Scalar.GetFloat(), 0f, 1f);
            float x = m_ValueA.GetFloat();
            float y = m_ValueB.GetFloat();
            return Mathf.Lerp(x, y, scalar);
        }
    }
}
