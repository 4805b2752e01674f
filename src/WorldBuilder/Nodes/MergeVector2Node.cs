/*
 * Implements a graph node that builds a Vector2 from two float inputs, x and y. It has no
 * selectable operation and no extra data, so both constructors only pass their arguments on to the
 * base class. MakeIO names the inputs and registers CreateVector as the output's value function,
 * so the inputs are read each time the vector is requested.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FileIO = Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class MergeVector2Node : NodeBase, INodeBase
    {
        public static string NODE_GUID => "621cd183-948f-4165-85cc-dad435ed4e91";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public static string NODE_CLASS_NAME => "Merge (x,y)";
        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// Input order fixes component order: the first Float becomes x and the second becomes y.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Float,
      NodeFactory.VarType.Float,
    };

        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Vector2,
    };
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        //members
        IO.InputBase m_XValueInput;
        IO.InputBase m_YValueInput;
        IO.Vector2Output m_Result;
        public MergeVector2Node(NodeTree nodeTree, Guid nodeInstanceGuid) :
          base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
        }
        public MergeVector2Node(NodeTree nodeTree, FileIO.NodeFile nodeFile, FileIO.NodeFileEntry nodeFileEntry) :
          base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
        }

        protected override void MakeIO()
        {
            m_XValueInput = Inputs[0];
            m_XValueInput.DisplayName = "x";
            m_YValueInput = Inputs[1];
            m_YValueInput.DisplayName = "y";

            // The single output is expected to be a Vector2Output, matching the one Vector2 output
            // type.
            m_Result = Outputs[0] as IO.Vector2Output;
            m_Result.DisplayName = "result";

            m_Result.SetGetValueFunc(CreateVector);
        }


        /// <summary>
        /// Each float is placed unchanged into its component, with no clamping or normalizing.
        /// Example: x = 2 and y = -1 give (2, -1).
        /// </summary>
        Vector2 CreateVector()
        {
            float x = m_XValueInput.GetFloat();
            float y = m_YValueInput.GetFloat();

            return new Vector2(x, y);
        }
    }
}
