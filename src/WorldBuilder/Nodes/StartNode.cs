/*
 * Defines the "Start" node, which has no inputs and a single flow output labelled "Start". The
 * static constructor builds the empty input list and one-entry output list passed to the base
 * constructor. MakeIO labels the output at index 0. Nothing here runs the node.
 */
using System;
using System.Collections.Generic;

using Worldbuilder.Nodes.FileIO;

using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class StartNode : NodeBase,INodeBase
    {
        static List<NodeFactory.VarType> m_InputTypes;
        static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }

        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        //OutputBase
        OutputBase m_FlowOutput;

        //Static
        public static string NODE_GUID { get { return "69853710-555c-4ab9-9893-916bc366bc93"; } }
        public static string NODE_CLASS_NAME { get { return ("Start"); } }

        /// <summary>
        /// An empty input list means nothing can flow into this node.
        /// </summary>
        static StartNode()
        {
            m_InputTypes = new();

            List<NodeFactory.VarType> outputTypes = new();
            outputTypes.Add(NodeFactory.VarType.Flow);
            m_OutputTypes = outputTypes;
        }

        public override Guid NodeClassGuid
        {
            get
            {
                return Guid.Parse(NODE_GUID);
            }
        }

        public override string NodeClassName
        {
            get
            {
                return NODE_CLASS_NAME;
            }
        }

        //Use internal
        public StartNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {

        }

        //Use when deserializing
        public StartNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) 
            : base(nodeTree, nodeFileEntry.Identity,nodeFileEntry,m_InputTypes,m_OutputTypes)
        {

        }

        /// <summary>
        /// Outputs[0] exists because the output type list holds exactly one Flow entry.
        /// </summary>
        protected override void MakeIO()
        {
            m_FlowOutput = Outputs[0];
            m_FlowOutput.DisplayName = "Start";
        }


    }
}
