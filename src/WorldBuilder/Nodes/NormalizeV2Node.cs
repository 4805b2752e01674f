/*
 * Implements a graph node that outputs the unit-length version of a Vector2 input. It has no
 * options or extra data. MakeIO names the slots and registers Normalize as the output's value
 * function, so the input is read and normalized each time the result is requested.
 */
using System;
using System.Collections.Generic;
using FileIO = Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class NormalizeV2Node : NodeBase, INodeBase
    {
        public static string NODE_GUID => "d205c03c-1987-49f8-bab6-43c74f565c51";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public static string NODE_CLASS_NAME => "Normalize (x,y)";
        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// One Vector2 input and one Vector2 output; MakeIO reads Inputs[0] and Outputs[0] on that
        /// basis.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Vector2,
    };

        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Vector2,
    };
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        //members
        IO.InputBase m_ValueInput;
        IO.Vector2Output m_ResultOutput;
        public NormalizeV2Node(NodeTree nodeTree, Guid nodeInstanceGuid) :
          base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
        }
        public NormalizeV2Node(NodeTree nodeTree, FileIO.NodeFile nodeFile, FileIO.NodeFileEntry nodeFileEntry) :
          base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
        }

        protected override void MakeIO()
        {
            m_ValueInput = Inputs[0];
            m_ValueInput.DisplayName = "value";
            m_ResultOutput = Outputs[0] as IO.Vector2Output;
            m_ResultOutput.DisplayName = "result";

            m_ResultOutput.SetGetValueFunc(Normalize);
        }

        /// <summary>
        /// The return type is written out in full because this file has no UnityEngine using
        /// directive.
        /// </summary>
        UnityEngine.Vector2 Normalize()
        {
            var a = m_ValueInput.GetVector2();

            // Keeps the direction and scales the length to 1, so (3, 4) becomes (0.6, 0.8).
            // Unity's normalized returns the zero vector when the length is too small to divide
            // by.
            return a.normalized;
        }
    }
}
