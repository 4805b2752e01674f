/*
 * Supplies a single fixed float, chosen by name from a dropdown, and takes no inputs. The static
 * constructor builds an empty input layout, one float output and the list of constant names. The
 * constructors set the starting name: "Pi" by default, or the string restored from the file. Get
 * maps the dropdown's current name to a value each time it is called, and GetExtraData returns
 * that same name so it can be saved.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Nodes.Utils;
using UnityEngine.UIElements;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    [ComponentCategory("Inputs\\Math")]
    public class MathConstantsNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "07ad7f2e-a0f3-4117-a5ff-e4848e8e7fb0"; } }
        public static string NODE_CLASS_NAME { get { return "Constants"; } }
        
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private FloatOutput m_ResultOutput;

        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static MathConstantsNode()
        {
            // An empty input list means the node has no sockets to connect into.
            m_InputTypes = new List<NodeFactory.VarType>();
            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Float
            };
            // The display names double as lookup keys. Get switches on these exact strings, so an
            // entry changed here but not there makes the output 0.
            m_OperationList = new List<string>();
            m_OperationList.Add("Pi");
            m_OperationList.Add("e");
            m_OperationList.Add("Phi (Golden Ratio)");
            m_OperationList.Add("g (Gravitational Acceleration)");
            m_OperationList.Add("c (Speed of Light)");
        }

        private Utils.NodeOperationDropdown m_OperationHandler;
        private static List<string> m_OperationList;

        public MathConstantsNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
            m_OperationHandler = new NodeOperationDropdown("Pi", null, null, m_OperationList);
        }

        public MathConstantsNode(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
            // A string id equal to NodeTree.INVALID_GUID means nothing was stored, so the node
            // starts on "Pi". Otherwise the saved name is taken from the file's string list.
            string operation = nodeFileEntry.ExtraDataStringId == NodeTree.INVALID_GUID ? "Pi" : nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
            m_OperationHandler = new NodeOperationDropdown(operation, null, null, m_OperationList);
        }

        protected override void MakeIO()
        {
            m_ResultOutput = Outputs[0] as FloatOutput;
            m_ResultOutput.DisplayName = "value";
            m_ResultOutput.SetGetValueFunc(Get);
        }

        private float Get()
        {
            switch (m_OperationHandler.Operation)
            {
                case "Pi":
                    return Mathf.PI;
                case "e":
                    return 2.7182817f;
                case "Phi (Golden Ratio)":
                    return 1.618034f;
                case "g (Gravitational Acceleration)":
                    return 9.81f;
                case "c (Speed of Light)":
                    // A float cannot hold this integer exactly. At this magnitude floats are
                    // spaced 32 apart, so the stored value is 299792448.
                    return 299792458f;
            }
            // Reached for any name not matched above, such as an unknown name loaded from a file.
            return 0;
        }

        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);
            m_OperationHandler.InsertVisual(NodeTree.ReferenceProvider.ElementFactory, m_NodeBox);
        }
        public override string GetExtraData(Worldbuilder.Nodes.FileIO.NodeFile nodeFile)
        {
            return m_OperationHandler.Operation;
        }
    }
}
