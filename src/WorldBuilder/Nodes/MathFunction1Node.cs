/*
 * Implements a graph node that applies one chosen single-argument math function to a float input
 * and exposes the result as a float output. A NodeOperationDropdown holds the chosen function
 * name: it starts from a default or from the string saved for this node, is drawn on the node by
 * InsertVisual, and is handed back by GetExtraData. MakeIO binds the base class's input and output
 * slots and registers Calc as the output's value function. The input is therefore read, and the
 * selected function applied, when the output asks for its value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using FileIO = Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class MathFunction1Node : NodeBase, INodeBase
    {
        /// <summary>
        /// Fixed class identifier; NodeClassGuid parses it on every access, so it must stay a valid
        /// GUID string.
        /// </summary>
        public static string NODE_GUID => "af2d9796-e005-485d-b410-06c7db434f09";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public static string NODE_CLASS_NAME => "f(x)";
        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// One Float input and one Float output; the base constructor receives these lists, and
        /// MakeIO indexes Inputs[0] and Outputs[0] on that basis.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Float,
    };


        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
    {
      NodeFactory.VarType.Float,
    };
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        //members
        IO.InputBase m_AInput;

        IO.FloatOutput m_FloatOutput;

        /// <summary>
        /// Holds the selected function name that Calc switches on and GetExtraData returns.
        /// </summary>
        Utils.NodeOperationDropdown m_OperationHandler;

        public MathFunction1Node(NodeTree nodeTree, Guid nodeInstanceGuid) :
          base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
            m_OperationHandler = new Utils.NodeOperationDropdown("deg sin", null, "x", m_OperationList);
        }
        public MathFunction1Node(NodeTree nodeTree, FileIO.NodeFile nodeFile, FileIO.NodeFileEntry nodeFileEntry) :
          base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
            // An entry with no extra-data string falls back to the same default as a new node;
            // otherwise the saved operation name is looked up in the file's string list.
            var operationString = nodeFileEntry.ExtraDataStringId == NodeTree.INVALID_GUID ? "deg sin" : nodeFile.StringList[nodeFileEntry.ExtraDataStringId];

            m_OperationHandler = new Utils.NodeOperationDropdown(operationString, null, "x", m_OperationList);
        }

        protected override void MakeIO()
        {
            m_AInput = Inputs[0];
            m_AInput.DisplayName = "x";

            m_FloatOutput = Outputs[0] as IO.FloatOutput;
            m_FloatOutput.DisplayName = "result";

            // Calc is not run here; it is handed to the output so the result is computed from the
            // current input whenever the value is requested.
            m_FloatOutput.SetGetValueFunc(Calc);
        }


        /// <summary>
        /// The 'deg' trigonometric variants convert degrees to radians before sin, cos and tan, and
        /// convert the radian result of asin, acos and atan back to degrees. Example: 'deg sin'
        /// with x = 30 gives sin(0.5236) ≈ 0.5, and 'deg asin' with x = 0.5 gives 0.5236 × Rad2Deg
        /// ≈ 30.
        /// </summary>
        float Calc()
        {
            var q = m_AInput.GetFloat();
            try
            {
                switch (m_OperationHandler.Operation)
                {
                    case "rad sin":
                        return Mathf.Sin(q);
                    case "rad cos":
                        return Mathf.Cos(q);
                    case "rad tan":
                        return Mathf.Tan(q);
                    // asin and acos yield NaN for x outside [-1, 1] instead of throwing.
                    case "rad asin":
                        return Mathf.Asin(q);
                    case "rad acos":
                        return Mathf.Acos(q);
                    case "rad atan":
                        return Mathf.Atan(q);

                    case "deg sin":
                        return Mathf.Sin(q * Mathf.Deg2Rad);
                    case "deg cos":
                        return Mathf.Cos(q * Mathf.Deg2Rad);
                    case "deg tan":
                        return Mathf.Tan(q * Mathf.Deg2Rad);
                    case "deg asin":
                        return Mathf.Asin(q) * Mathf.Rad2Deg;
                    case "deg acos":
                        return Mathf.Acos(q) * Mathf.Rad2Deg;
                    case "deg atan":
                        return Mathf.Atan(q) * Mathf.Rad2Deg;

                    case "deg to rad":
                        return q * Mathf.Deg2Rad;
                    case "rad to deg":
                        return q * Mathf.Rad2Deg;

                    // For x = 0 these give negative infinity, and for negative x they give NaN;
                    // neither throws, so the catch below does not turn them into 0.
                    case "log10":
                        return Mathf.Log10(q);
                    case "ln":
                        return Mathf.Log(q);

                    case "* PI":
                        return q * Mathf.PI;

                    case "Abs":
                        return Mathf.Abs(q);

                    // Any operation name outside these cases, including one loaded from a file,
                    // yields 0.
                    default:
                        return 0;
                }
            }
            catch (Exception ex)
            {
                // Any exception raised inside the switch is logged by its message and replaced by
                // 0, so the output still returns a number.
                Debug.LogError(ex.Message);
                return 0;
            }
        }


        /// <summary>
        /// These are the options offered by the dropdown. Each entry must match a case label in
        /// Calc exactly, including case and spacing, or selecting it yields 0. Static initializers
        /// run before any constructor, so this list is already set when the constructors pass it
        /// on, even though it is declared after them.
        /// </summary>
        static readonly List<string> m_OperationList = new List<string>()
        {
            "rad sin",
            "rad cos",
            "rad tan",

            "rad asin",
            "rad acos",
            "rad atan",

            "deg sin",
            "deg cos",
            "deg tan",

            "deg asin",
            "deg acos",
            "deg atan",

            "deg to rad",
            "rad to deg",

            "log10",
            "ln",

            "* PI",
            
            "Abs",
        };


        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);

            // The dropdown is added into m_NodeBox after the base visual has been inserted.
            m_OperationHandler.InsertVisual(NodeTree.ReferenceProvider.ElementFactory, m_NodeBox);
        }

        public override string GetExtraData(FileIO.NodeFile nodeFile)
        {


            // The saved extra data is just the operation name, which is the kind of string the
            // loading constructor reads back from StringList.
            return m_OperationHandler.Operation;
        }
    }
}
