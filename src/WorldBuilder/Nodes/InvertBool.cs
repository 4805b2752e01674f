/*
 * Outputs the logical negation of a single bool input. MakeIO binds the one input and the one
 * output by index and registers Invert as the output's value function. An unconnected input
 * produces false.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    [ComponentCategory("Operations\\Boolean")]
    public class InvertBoolNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "75a60f63-eba8-42bc-b852-158b995a2b47"; } }
        public static string NODE_CLASS_NAME { get { return "Invert Bool"; } }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private InputBase m_ValueInput;
        private BoolOutput m_Result;

        /// <summary>
        /// One Bool in and one Bool out. Inputs[0] and Outputs[0] in MakeIO depend on this count
        /// and order.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static InvertBoolNode()
        {
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Bool
            };
            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Bool
            };
        }

        public InvertBoolNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
        }

        public InvertBoolNode(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
        }

        protected override void MakeIO()
        {
            m_ValueInput = Inputs[0];
            m_ValueInput.DisplayName = "value";

            // The as-cast gives null unless the output built from the Bool entry is a BoolOutput,
            // and the next line would then throw.
            m_Result = Outputs[0] as BoolOutput;
            m_Result.DisplayName = "result";
            m_Result.SetGetValueFunc(Invert);
        }

        private bool Invert()
        {
            // An unconnected input yields false, not the negation of some default value. The
            // result is true only when a connected input reads false.
            if (!m_ValueInput.HasValidConnection()) { return false; }
            bool x = m_ValueInput.GetBool();
            return !x;
        }
    }
}
