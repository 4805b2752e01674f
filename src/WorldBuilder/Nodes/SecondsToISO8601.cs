/*
 * Node that turns a number of seconds into the ISO 8601 duration text produced by XmlConvert.
 * MakeIO names the float input and the string output built from the static type lists. It installs
 * GetIsoString as the output's value function, so the conversion runs on every read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WorldBuilder.Nodes;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class SecondsToISO8601:NodeBase, INodeBase
    {
        public static string NODE_GUID { get; } = "01cc75f6-6ba0-474b-bf27-96c1950ebe1c";
        public static string NODE_CLASS_NAME { get; } = "Seconds To ISO8601";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;

        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Float };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.String };
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        private InputBase m_FloatInput;
        private StringOutput m_StringOutput;


        public SecondsToISO8601(NodeTree nodeTree, Guid nodeInstanceGuid):base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {

        }

        public SecondsToISO8601(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, 
            nodeFileEntry.Identity,
            nodeFileEntry,
            m_InputTypes,
            m_OutputTypes
            )
        {

        }


        protected override void MakeIO()
        {
            m_FloatInput = Inputs[0];
            m_FloatInput.DisplayName = "sec";

            m_StringOutput = Outputs[0] as StringOutput;
            m_StringOutput.DisplayName = "result";
            m_StringOutput.SetGetValueFunc(GetIsoString);
        }

        private string GetIsoString()
        {
            // The float goes through TimeSpan.FromSeconds and then XmlConvert.ToString. For
            // example, 3661 gives "PT1H1M1S", 1.5 gives "PT1.5S" and -5 gives "-PT5S". NaN, or a
            // value beyond TimeSpan's range, makes FromSeconds throw.
            return XmlConvert.ToString(TimeSpan.FromSeconds(m_FloatInput.GetFloat()));
        }
    }
}
