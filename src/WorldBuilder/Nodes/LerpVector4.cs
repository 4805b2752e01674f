/*
 * Interpolates component by component between two Vector4 inputs, a and b, by a float t clamped to
 * 0..1, producing one Vector4 output. The static layout lists the two vectors before the scalar.
 * MakeIO binds the slots in that order and registers Calc, which reads all three inputs each time
 * it runs.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    [ComponentCategory("Operations\\Mathematics")]
    public class LerpVector4 : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "e43bb84b-b264-480b-87b6-25ec6083d18c"; } }
        public static string NODE_CLASS_NAME { get { return "Lerp V4(a,b,t)"; } }
        
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private InputBase m_AVector;
        private InputBase m_BVector;
        private InputBase m_Scalar;

        private Vector4Output m_ResultOutput;

        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static LerpVector4()
        {
            // Index order is a, b, t. Inputs[2] must stay the Float slot, because Calc reads it
            // with GetFloat.
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Vector4,
                NodeFactory.VarType.Vector4,
                NodeFactory.VarType.Float
            };
            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Vector4
            };
        }

        public LerpVector4(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
        }

        public LerpVector4(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
        }

        protected override void MakeIO()
        {
            m_AVector = Inputs[0];
            m_AVector.DisplayName = "a";
            m_BVector = Inputs[1];
            m_BVector.DisplayName = "b";
            m_Scalar = Inputs[2];
            m_Scalar.DisplayName = "t";

            // The as-cast needs a Vector4Output at index 0. Anything else leaves null, and the
            // next line throws.
            m_ResultOutput = Outputs[0] as Vector4Output;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        private Vector4 Calc()
        {
            // Example: a = (0, 0, 0, 0), b = (2, 4, 6, 8) and t = 0.5 give (1, 2, 3, 4). A t of 3
            // is clamped to 1 and returns b.
            float scalar = Math.Clamp(m_Scalar.GetFloat(), 0f, 1f);
            Vector4 x = m_AVector.GetVector4();
            Vector4 y = m_BVector.GetVector4();
            return Vector4.Lerp(x, y, scalar);
        }
    }
}
