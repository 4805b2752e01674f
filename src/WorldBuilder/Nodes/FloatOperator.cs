/*
 * Computes one float from two float inputs, x and y, using an operator (+, -, *, /, %) picked from
 * a dropdown. The static constructor builds the shared slot types and the operator list before any
 * instance exists. Each constructor then sets the starting operator: "+" for a new node, or the
 * string restored from the file. MakeIO binds the slots by index and hands Calc to the output, so
 * Calc switches on the dropdown's current symbol each time it runs.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Nodes.Utils;
using UnityEngine.UIElements;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    [ComponentCategory("Operations\\Float")]
    public class FloatOperatorNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "14f87779-934c-467d-ae93-2dec09ca6107"; } }
        public static string NODE_CLASS_NAME { get { return "x?y"; } }
        
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private InputBase m_AInput;
        private InputBase m_BInput;
        private FloatOutput m_ResultOutput;

        /// <summary>
        /// Slot types by index: the two Float entries become Inputs[0] (x) and Inputs[1] (y) in
        /// MakeIO, and the single Float output becomes Outputs[0].
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static FloatOperatorNode()
        {
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Float,
                NodeFactory.VarType.Float
            };
            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Float
            };
            // Each symbol must match a case label in Calc exactly, or choosing it makes Calc
            // return 0.
            m_OperationList = new List<string>();
            m_OperationList.Add("+");
            m_OperationList.Add("-");
            m_OperationList.Add("*");
            m_OperationList.Add("/");
            m_OperationList.Add("%");
        }

        private Utils.NodeOperationDropdown m_OperationHandler;
        private static List<string> m_OperationList;

        public FloatOperatorNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
            m_OperationHandler = new NodeOperationDropdown("+", "x", "y", m_OperationList);
        }

        public FloatOperatorNode(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
            // An ExtraDataStringId equal to NodeTree.INVALID_GUID means no operator was stored, so
            // the node starts on "+". Otherwise the id indexes the file's string list.
            string operation =  nodeFileEntry.ExtraDataStringId == NodeTree.INVALID_GUID ? "+" : nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
            m_OperationHandler = new NodeOperationDropdown(operation, "x", "y", m_OperationList);
        }

        protected override void MakeIO()
        {
            m_AInput = Inputs[0];
            m_AInput.DisplayName = "x";

            m_BInput = Inputs[1];
            m_BInput.DisplayName = "y";

            // The as-cast yields null if Outputs[0] is not a FloatOutput, and the next line would
            // then throw. This relies on the Float entry in m_OutputTypes.
            m_ResultOutput = Outputs[0] as FloatOutput;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        private float Calc()
        {
            float x = m_AInput.GetFloat();
            float y = m_BInput.GetFloat();

            switch (m_OperationHandler.Operation)
            {
                case "+":
                    return x + y;
                case "-":
                    return x - y;
                case "*":
                    return x * y;
                case "/":
                    // If the division throws, the result falls back to positive infinity instead
                    // of passing the exception on.
                    float result;
                    try
                    {
                        result = x / y;
                    }
                    catch
                    {
                        result = float.PositiveInfinity;
                    }
                    return result;
                // The C# float remainder keeps the sign of x: -7 % 3 gives -1, and 7.5 % 2 gives
                // 1.5.
                case "%":
                    return x % y;
            }
            // Reached only for a symbol not matched above, such as an unrecognised string loaded
            // from a file.
            return 0;
        }

        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);
            m_OperationHandler.InsertVisual(NodeTree.ReferenceProvider.ElementFactory, m_NodeBox);
        }
        /// <summary>
        /// The operator symbol itself is the node's extra data, in the same string form that the
        /// loading constructor reads back through ExtraDataStringId.
        /// </summary>
        public override string GetExtraData(Worldbuilder.Nodes.FileIO.NodeFile nodeFile)
        {
            return m_OperationHandler.Operation;
        }
    }
}
