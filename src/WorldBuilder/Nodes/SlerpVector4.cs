/*
 * Node that spherically interpolates between two rotations carried as Vector4 values. The x, y, z
 * and w of each Vector4 are copied into a Unity Quaternion in that order. The third input, t, is
 * clamped to 0..1, and the result of Quaternion.Slerp is returned as a Vector4. The output's value
 * function is Calc, so the interpolation reruns whenever the result is read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WorldBuilder.Nodes;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class SlerpVector4 : NodeBase, INodeBase
    {
        public static string NODE_GUID { get; } = "86794180-418e-4dca-b9c4-87299433c505";
        public static string NODE_CLASS_NAME { get; } = "Slerp(R1,R2,t)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;
        
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
        {
            NodeFactory.VarType.Vector4,
            NodeFactory.VarType.Vector4,
            NodeFactory.VarType.Float
        };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>() 
        {
            NodeFactory.VarType.Vector4
        };
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        private InputBase m_AVector4;
        private InputBase m_BVector4;
        private InputBase m_Scalar;
        private Vector4Output m_ScaledOutput;

        public SlerpVector4(NodeTree nodeTree, Guid nodeInstanceGuid):base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {

        }

        public SlerpVector4(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, 
            nodeFileEntry.Identity,
            nodeFileEntry,
            m_InputTypes,
            m_OutputTypes
            )
        {

        }

        protected override void MakeIO()
        {
            m_AVector4 = Inputs[0];
            m_AVector4.DisplayName = "a";

            m_BVector4 = Inputs[1];
            m_BVector4.DisplayName = "b";

            m_Scalar = Inputs[2];
            m_Scalar.DisplayName = "t";

            m_ScaledOutput = Outputs[0] as Vector4Output;
            m_ScaledOutput.DisplayName = "result";
            m_ScaledOutput.SetGetValueFunc(Calc);
        }

        private Vector4 Calc()
        {
            var aVector4 = m_AVector4.GetVector4();
            var bVector4 = m_BVector4.GetVector4();
            var a = new Quaternion(aVector4.x,aVector4.y,aVector4.z,aVector4.w);
            var b = new Quaternion(bVector4.x, bVector4.y, bVector4.z, bVector4.w);
            // System.Math.Clamp keeps t within [0, 1] before Slerp, so 1.7 becomes 1 (the b end)
            // and -0.2 becomes 0 (the a end).
            var scalar = Math.Clamp(m_Scalar.GetFloat(),0f,1f);
            var result = Quaternion.Slerp(a, b, scalar);
            // Components go back out in x, y, z, w order, matching how the inputs were read, so
            // the result can feed another SlerpVector4.
            return new Vector4(result.x, result.y, result.z, result.w);
        }
    }
}
