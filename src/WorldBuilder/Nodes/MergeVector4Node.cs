/*
 * Implements a graph node that builds a Vector4 from four float inputs, x, y, z and w. It carries
 * no operation choice or extra data, so both constructors simply forward to the base class. MakeIO
 * labels the four inputs and registers CreateVector as the output's value function, so the inputs
 * are read each time the vector is requested.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FileIO = Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class MergeVector4Node : NodeBase, INodeBase
    {
        public static string NODE_GUID => "a6d2b48b-0c50-41a2-b716-1ced43c6eaa8";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public static string NODE_CLASS_NAME => "Merge (x,y,z,w)";
        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// The four Float inputs map in order to x, y, z and w; MakeIO indexes Inputs[0] to
        /// Inputs[3] on that basis.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Float,
      NodeFactory.VarType.Float,
      NodeFactory.VarType.Float,
      NodeFactory.VarType.Float,
    };

        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Vector4,
    };
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        //members
        IO.InputBase m_XValueInput;
        IO.InputBase m_YValueInput;
        IO.InputBase m_ZValueInput;
        IO.InputBase m_WValueInput;
        IO.Vector4Output m_Result;
        public MergeVector4Node(NodeTree nodeTree, Guid nodeInstanceGuid) :
          base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
        }
        public MergeVector4Node(NodeTree nodeTree, FileIO.NodeFile nodeFile, FileIO.NodeFileEntry nodeFileEntry) :
          base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
        }

        protected override void MakeIO()
        {
            m_XValueInput = Inputs[0];
            m_XValueInput.DisplayName = "x";
            m_YValueInput = Inputs[1];
            m_YValueInput.DisplayName = "y";
            m_ZValueInput = Inputs[2];
            m_ZValueInput.DisplayName = "z";
            m_WValueInput = Inputs[3];
            m_WValueInput.DisplayName = "w";

            // The single output is expected to be a Vector4Output, matching the one Vector4 output
            // type.
            m_Result = Outputs[0] as IO.Vector4Output;
            m_Result.DisplayName = "result";

            m_Result.SetGetValueFunc(CreateVector);
        }


        /// <summary>
        /// Each float is copied unchanged into its component, in input order. Example: x = 1, y =
        /// 2, z = 3 and w = 0 give (1, 2, 3, 0).
        /// </summary>
        Vector4 CreateVector()
        {
            float x = m_XValueInput.GetFloat();
            float y = m_YValueInput.GetFloat();
            float z = m_ZValueInput.GetFloat();
            float w = m_WValueInput.GetFloat();

            return new Vector4(x, y, z, w);
        }
    }
}
