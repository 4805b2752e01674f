/*
 * Implements a graph node that builds a Vector3 from three float inputs, x, y and z. There is no
 * operation choice and no extra data, so both constructors only forward to the base class. MakeIO
 * names the three inputs and registers CreateVector as the output's value function, so each
 * request for the result reads all three inputs afresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FileIO = Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class MergeVector3Node : NodeBase, INodeBase
    {
        public static string NODE_GUID => "be11f862-bfa3-4c85-9863-714cabb71a19";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public static string NODE_CLASS_NAME => "Merge (x,y,z)";
        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// The three Float inputs map in order to x, y and z; MakeIO indexes Inputs[0] to Inputs[2]
        /// on that basis.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Float,
      NodeFactory.VarType.Float,
      NodeFactory.VarType.Float,
    };

        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Vector3,
    };
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        //members
        IO.InputBase m_XValueInput;
        IO.InputBase m_YValueInput;
        IO.InputBase m_ZValueInput;

        IO.Vector3Output m_Result;
        public MergeVector3Node(NodeTree nodeTree, Guid nodeInstanceGuid) :
          base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
        }
        public MergeVector3Node(NodeTree nodeTree, FileIO.NodeFile nodeFile, FileIO.NodeFileEntry nodeFileEntry) :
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

            // The single output is expected to be a Vector3Output, matching the one Vector3 output
            // type.
            m_Result = Outputs[0] as IO.Vector3Output;
            m_Result.DisplayName = "result";

            m_Result.SetGetValueFunc(CreateVector);
        }


        /// <summary>
        /// Each float is placed unchanged into its component. Example: x = 1, y = 0 and z = 3 give
        /// (1, 0, 3).
        /// </summary>
        Vector3 CreateVector()
        {
            float x = m_XValueInput.GetFloat();
            float y = m_YValueInput.GetFloat();
            float z = m_ZValueInput.GetFloat();

            return new Vector3(x, y, z);
        }
    }
}
