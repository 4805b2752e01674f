/*
 * Implements a graph node that combines two Vector3 inputs by addition, subtraction or cross
 * product and exposes the result as a Vector3 output. A NodeOperationDropdown holds the chosen
 * operator, starting from "+" or from the string saved for this node. InsertVisual shows it on the
 * node, and GetExtraData returns it for saving. MakeIO wires the inputs and registers Calc as the
 * output's value function, so the operation runs on the current inputs whenever the output is
 * read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using FileIO = Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class MathOperationsV3V3Node : NodeBase, INodeBase
    {
        public static string NODE_GUID => "56b22f10-c34f-43c6-be58-452dd9315592";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public static string NODE_CLASS_NAME => "(x,y,z)?(x,y,z)";
        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// Two Vector3 inputs, a then b, and one Vector3 output; MakeIO indexes Inputs and Outputs
        /// in this order.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Vector3,
      NodeFactory.VarType.Vector3,
    };

        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Vector3,
    };
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        //members
        IO.InputBase m_AVector;
        IO.InputBase m_BVector;
        IO.Vector3Output m_ResultOutput;

        Utils.NodeOperationDropdown m_OperationHandler;

        public MathOperationsV3V3Node(NodeTree nodeTree, Guid nodeInstanceGuid) :
          base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
            m_OperationHandler = new Utils.NodeOperationDropdown("+", "a", "b", m_OperationList);
        }
        public MathOperationsV3V3Node(NodeTree nodeTree, FileIO.NodeFile nodeFile, FileIO.NodeFileEntry nodeFileEntry) :
          base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
            // A missing extra-data string means addition; otherwise the saved operator name comes
            // from the file's string list.
            var operationString = nodeFileEntry.ExtraDataStringId == NodeTree.INVALID_GUID ? "+" : nodeFile.StringList[nodeFileEntry.ExtraDataStringId];

            m_OperationHandler = new Utils.NodeOperationDropdown(operationString, "a", "b", m_OperationList);
        }

        protected override void MakeIO()
        {
            m_AVector = Inputs[0];
            m_AVector.DisplayName = "a";
            m_BVector = Inputs[1];
            m_BVector.DisplayName = "b";

            // The single output is expected to be a Vector3Output, matching the one Vector3 output
            // type.
            m_ResultOutput = Outputs[0] as IO.Vector3Output;
            m_ResultOutput.DisplayName = "result";

            m_ResultOutput.SetGetValueFunc(Calc);
        }

        /// <summary>
        /// Calc checks "+" and then "-"; any other name, whether "X" or something unknown, falls
        /// through to the cross product. Operand order matters: a = (1, 0, 0) and b = (0, 1, 0)
        /// give (0, 0, 1), while swapping a and b gives (0, 0, -1).
        /// </summary>
        Vector3 Calc()
        {
            var a = m_AVector.GetVector3();
            var b = m_BVector.GetVector3();

            if (m_OperationHandler.Operation == "+")
            {
                return a + b;
            }
            else if (m_OperationHandler.Operation == "-")
            {
                return a - b;
            }
            else
            {
                return Vector3.Cross(a, b);
            }
        }


        /// <summary>
        /// "+" and "-" must match the comparisons in Calc exactly, while "X" selects the cross
        /// product only because it reaches the final else branch.
        /// </summary>
        static readonly List<string> m_OperationList = new List<string>()
        {
            "+",
            "-",
            "X"
        };


        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);

            // Puts the operator dropdown into m_NodeBox after the base visual is inserted.
            m_OperationHandler.InsertVisual(NodeTree.ReferenceProvider.ElementFactory, m_NodeBox);
        }

        public override string GetExtraData(FileIO.NodeFile nodeFile)
        {
            // The operator name is the node's whole extra data and is what the loading constructor
            // expects to find.
            return m_OperationHandler.Operation;
        }
    }
}
