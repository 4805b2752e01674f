/*
 * Implements a graph node that adds or subtracts two Vector4 inputs and exposes the result as a
 * Vector4 output. The chosen operator lives in a NodeOperationDropdown, initialised to "+" or to
 * the string saved for this node. InsertVisual shows the dropdown, and GetExtraData returns the
 * operator for saving. MakeIO wires the inputs and registers Calc with the output, so both inputs
 * are read each time the result is requested.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using FileIO = Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class MathOperationsV4V4Node : NodeBase, INodeBase
    {
        public static string NODE_GUID => "c388539d-8ce1-4785-849e-0a836d77e999";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public static string NODE_CLASS_NAME => "(x,y,z,w)?(x,y,z,w)";
        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// Two Vector4 inputs and one Vector4 output; MakeIO's indexing of Inputs and Outputs
        /// follows this order and count.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Vector4,
      NodeFactory.VarType.Vector4,
    };

        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Vector4,
    };
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        //members
        IO.InputBase m_AVector;
        IO.InputBase m_BVector;
        IO.Vector4Output m_ResultOutput;

        Utils.NodeOperationDropdown m_OperationHandler;

        public MathOperationsV4V4Node(NodeTree nodeTree, Guid nodeInstanceGuid) :
          base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
            m_OperationHandler = new Utils.NodeOperationDropdown("+", "a", "b", m_OperationList);

        }

        public MathOperationsV4V4Node(NodeTree nodeTree, FileIO.NodeFile nodeFile, FileIO.NodeFileEntry nodeFileEntry) :
          base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
            // With no saved extra-data string the node starts with addition; otherwise the
            // operator name is read from the file's string list.
            var operationString = nodeFileEntry.ExtraDataStringId == NodeTree.INVALID_GUID ? "+" : nodeFile.StringList[nodeFileEntry.ExtraDataStringId];

            m_OperationHandler = new Utils.NodeOperationDropdown(operationString, "a", "b", m_OperationList);
        }

        protected override void MakeIO()
        {
            m_AVector = Inputs[0];
            m_AVector.DisplayName = "a";
            m_BVector = Inputs[1];
            m_BVector.DisplayName = "b";

            // The single output is expected to be a Vector4Output, matching the one Vector4 output
            // type.
            m_ResultOutput = Outputs[0] as IO.Vector4Output;
            m_ResultOutput.DisplayName = "result";

            m_ResultOutput.SetGetValueFunc(Calc);
        }

        /// <summary>
        /// Only the exact string "+" adds; anything else, including an unrecognised name,
        /// subtracts. Example: a = (1, 1, 1, 1) and b = (0, 2, 0, 2) give (1, 3, 1, 3) for "+" and
        /// (1, -1, 1, -1) otherwise.
        /// </summary>
        Vector4 Calc()
        {
            var a = m_AVector.GetVector4();
            var b = m_BVector.GetVector4();

            if (m_OperationHandler.Operation == "+")
            {
                return a + b;
            }
            else
            {
                return a - b;
            }
        }


        /// <summary>
        /// These are the dropdown choices; "+" must match the comparison in Calc exactly.
        /// </summary>
        static readonly List<string> m_OperationList = new List<string>()
        {
            "+",
            "-"
        };


        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);

            // The operator dropdown is placed inside m_NodeBox after the base visual is set up.
            m_OperationHandler.InsertVisual(NodeTree.ReferenceProvider.ElementFactory, m_NodeBox);
        }

        public override string GetExtraData(FileIO.NodeFile nodeFile)
        {
            // Returns the operator name as extra data, the string the loading constructor reads
            // back.
            return m_OperationHandler.Operation;
        }
    }
}
