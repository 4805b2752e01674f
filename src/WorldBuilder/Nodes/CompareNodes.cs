/*
 * Defines graph nodes that compare or measure two inputs and expose one result. Every class
 * follows the same pattern. A static constructor fills shared lists of input and output types, and
 * both instance constructors pass those lists to NodeBase. MakeIO then takes Inputs[0], Inputs[1]
 * and Outputs[0], names them, and registers with SetGetValueFunc the method that supplies the
 * output's value from the two inputs. CompareFloatNode also keeps a NodeOperationDropdown holding
 * the chosen comparison operator, which it restores from a NodeFile string list on load and
 * returns from GetExtraData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Nodes.Utils;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes {
    /// <summary>
    /// Compares two floats with an operator picked in a dropdown; the operator text is what this
    /// node stores as extra data.
    /// </summary>
    public class CompareFloatNode : NodeBase, INodeBase {
        /// <summary>
        /// Built once by the static constructor and passed to NodeBase by both instance
        /// constructors; every instance shares this same list object, so changing it affects all
        /// float compare nodes.
        /// </summary>
        static List<NodeFactory.VarType> m_InputTypes;
        static List<NodeFactory.VarType> m_OutputTypes;
        InputBase m_AInput;
        InputBase m_BInput;
        BoolOutput m_BoolOutput;
        NodeOperationDropdown m_OperationHandler;
        /// <summary>
        /// The five operator strings handed to the dropdown; they match the cases in Compare one to
        /// one.
        /// </summary>
        static List<string> m_ComparisonList;
        /// <summary>
        /// NodeClassGuid parses this text on every access, so it has to stay in a form Guid.Parse
        /// accepts or the property throws FormatException.
        /// </summary>
        public static string NODE_GUID => "f91e2624-745c-4ac5-bc99-3c9429bf8d1a";
        public static string NODE_CLASS_NAME => "Compare x ? y";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        /// <summary>
        /// Exposes the shared type list itself rather than a copy, so callers see, and can alter,
        /// the list every instance was built with.
        /// </summary>
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        /// <summary>
        /// Creates a new node with "&gt;" as its starting operator. The static lists are already
        /// filled here, because the runtime runs the static constructor before the first instance
        /// constructor.
        /// </summary>
        public CompareFloatNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
            m_OperationHandler = new NodeOperationDropdown(">", "x", "y", m_ComparisonList);
        }

        /// <summary>
        /// Rebuilds a saved node. When ExtraDataStringId differs from NodeTree.INVALID_GUID it is
        /// used as an index into nodeFile.StringList to recover the operator text; otherwise the
        /// node falls back to "&gt;" just like a new one.
        /// </summary>
        public CompareFloatNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {
            string operation = (nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID) ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : ">";
            m_OperationHandler = new NodeOperationDropdown(operation, "x", "y", m_ComparisonList);
        }

        /// <summary>
        /// Binds the first two inputs as x and y and the first output as the result, in the order
        /// the static constructor listed the types. The as cast expects Outputs[0] to be a
        /// BoolOutput; for any other type it yields null and the DisplayName assignment throws
        /// NullReferenceException.
        /// </summary>
        protected override void MakeIO() {
            m_AInput = Inputs[0];
            m_AInput.DisplayName = "x";
            m_BInput = Inputs[1];
            m_BInput.DisplayName = "y";
            m_BoolOutput = Outputs[0] as BoolOutput;
            m_BoolOutput.DisplayName = "result";
            // From here on the output's value is produced by Compare from the current inputs and
            // operator.
            m_BoolOutput.SetGetValueFunc(Compare);
        }

        /// <summary>
        /// Reads both inputs on each call and applies the current operator, so a dropdown change
        /// affects the next result with no extra step. For example x = 2, y = 3 gives false with
        /// "&gt;" and true with "&lt;=". An operator text outside the five cases reaches the final
        /// return false. Because IEEE comparisons involving NaN are false, a NaN input also yields
        /// false for every operator.
        /// </summary>
        public bool Compare() {
            float x = m_AInput.GetFloat();
            float y = m_BInput.GetFloat();
            switch (m_OperationHandler.Operation) {
                case "<":
                return x < y;
                case "<=":
                return x <= y;
                // Exact float equality: values that differ by any rounding error compare unequal,
                // unlike the tolerant vector equality used by the nodes below.
                case "==":
                return x == y;
                case ">=":
                return x >= y;
                case ">":
                return x > y;
            }
            return false;
        }

        /// <summary>
        /// Runs the base insertion first and then adds the operator dropdown into m_NodeBox, using
        /// the element factory from the tree's reference provider.
        /// </summary>
        public override void InsertVisual(NodeTreeVisualizer visualizer, UnityEngine.UIElements.VisualElement root, Vector2 position) {
            base.InsertVisual(visualizer, root, position);
            m_OperationHandler.InsertVisual(NodeTree.ReferenceProvider.ElementFactory, m_NodeBox);
        }

        /// <summary>
        /// Hands back the operator text, such as "&gt;=", as the node's extra data; this is the
        /// same kind of string the loading constructor reads from the file's string list.
        /// </summary>
        public override string GetExtraData(NodeFile nodeFile) {
            return m_OperationHandler.Operation;
        }

        /// <summary>
        /// Runs once before the class is first used. Two Float inputs and one Bool output fix the
        /// layout that MakeIO indexes; reordering or removing an entry would shift what Inputs[0],
        /// Inputs[1] or Outputs[0] refer to.
        /// </summary>
        static CompareFloatNode() {
            List<NodeFactory.VarType> inputs = new List<NodeFactory.VarType>();
            inputs.Add(NodeFactory.VarType.Float);
            inputs.Add(NodeFactory.VarType.Float);
            m_InputTypes = inputs;
            List<NodeFactory.VarType> outputs = new List<NodeFactory.VarType>();
            outputs.Add(NodeFactory.VarType.Bool);
            m_OutputTypes = outputs;

            var comparison = new List<string>();
            comparison.Add("<");
            comparison.Add(">");
            comparison.Add("<=");
            comparison.Add(">=");
            comparison.Add("==");
            m_ComparisonList = comparison;
        }
    }

    /// <summary>
    /// Tells whether two game object inputs carry the same id; it has no operator and no extra
    /// data.
    /// </summary>
    public class CompareObjectsNode : NodeBase, INodeBase {
        static List<NodeFactory.VarType> m_InputTypes;
        static List<NodeFactory.VarType> m_OutputTypes;
        InputBase m_AInput;
        InputBase m_BInput;
        BoolOutput m_BoolOutput;
        public static string NODE_GUID => "e6ddc5a8-4edc-4f35-9961-183fe5f3320d";
        public static string NODE_CLASS_NAME => "Is Identical (objA, objB)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;
        public CompareObjectsNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
        }

        public CompareObjectsNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {
        }

        /// <summary>
        /// Same binding as the float compare node, with the inputs shown as a and b and the bool
        /// output driven by IsEqual.
        /// </summary>
        protected override void MakeIO() {
            m_AInput = Inputs[0];
            m_AInput.DisplayName = "a";
            m_BInput = Inputs[1];
            m_BInput.DisplayName = "b";
            m_BoolOutput = Outputs[0] as BoolOutput;
            m_BoolOutput.DisplayName = "result";
            m_BoolOutput.SetGetValueFunc(IsEqual);
        }

        /// <summary>
        /// Compares the ids that GetGameObjectId returns rather than the objects themselves, so two
        /// inputs with the same id give true. No connection check is made here, unlike the vector
        /// compare nodes, so the result rests solely on what GetGameObjectId returns for each
        /// input.
        /// </summary>
        private bool IsEqual() {
            Guid guidA = m_AInput.GetGameObjectId();
            Guid guidB = m_BInput.GetGameObjectId();
            return guidA == guidB;
        }

        /// <summary>
        /// Both inputs are GameObject typed and the single output is Bool, matching the BoolOutput
        /// cast in MakeIO.
        /// </summary>
        static CompareObjectsNode() {
            List<NodeFactory.VarType> inputs = new List<NodeFactory.VarType>();
            inputs.Add(NodeFactory.VarType.GameObject);
            inputs.Add(NodeFactory.VarType.GameObject);
            m_InputTypes = inputs;
            List<NodeFactory.VarType> outputs = new List<NodeFactory.VarType>();
            outputs.Add(NodeFactory.VarType.Bool);
            m_OutputTypes = outputs;
        }
    }

    /// <summary>
    /// Tests whether two Vector2 inputs are equal and outputs a bool.
    /// </summary>
    public class CompareV2Node : NodeBase, INodeBase {
        static List<NodeFactory.VarType> m_InputTypes;
        static List<NodeFactory.VarType> m_OutputTypes;
        InputBase m_VectorAInput;
        InputBase m_VectorBInput;
        /// <summary>
        /// The bool output that MakeIO binds to Compare.
        /// </summary>
        BoolOutput m_DistanceOutput;
        public static string NODE_GUID => "c7b457f8-822f-49f6-83d5-289c3990bc1b";
        public static string NODE_CLASS_NAME => "Compare (x,y) == (x,y)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;
        public CompareV2Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
        }

        public CompareV2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {
        }

        protected override void MakeIO() {
            m_VectorAInput = Inputs[0];
            m_VectorAInput.DisplayName = "a";
            m_VectorBInput = Inputs[1];
            m_VectorBInput.DisplayName = "b";
            m_DistanceOutput = Outputs[0] as BoolOutput;
            m_DistanceOutput.DisplayName = "result";
            m_DistanceOutput.SetGetValueFunc(Compare);
        }

        /// <summary>
        /// Returns false when either input lacks a valid connection, so a pair of unconnected
        /// inputs never counts as equal. Otherwise it uses Unity's Vector2 ==, which treats vectors
        /// whose difference lies within a tiny tolerance as equal, not only exactly identical ones.
        /// </summary>
        private bool Compare() {
            if (!m_VectorAInput.HasValidConnection() || !m_VectorBInput.HasValidConnection()) {
                return false;
            }
            return m_VectorAInput.GetVector2() == m_VectorBInput.GetVector2();
        }

        /// <summary>
        /// Two Vector2 inputs and one Bool output, read by index in MakeIO.
        /// </summary>
        static CompareV2Node() {
            List<NodeFactory.VarType> inputs = new List<NodeFactory.VarType>();
            inputs.Add(NodeFactory.VarType.Vector2);
            inputs.Add(NodeFactory.VarType.Vector2);
            m_InputTypes = inputs;
            List<NodeFactory.VarType> outputs = new List<NodeFactory.VarType>();
            outputs.Add(NodeFactory.VarType.Bool);
            m_OutputTypes = outputs;
        }
    }

    /// <summary>
    /// Three-component version of the Vector2 equality node, with the same connection guard.
    /// </summary>
    public class CompareV3Node : NodeBase, INodeBase {
        static List<NodeFactory.VarType> m_InputTypes;
        static List<NodeFactory.VarType> m_OutputTypes;
        InputBase m_VectorAInput;
        InputBase m_VectorBInput;
        BoolOutput m_DistanceOutput;
        public static string NODE_GUID => "e65b126f-9c99-4970-9a61-0257ed3e907c";
        public static string NODE_CLASS_NAME => "Compare (x,y,z) == (x,y,z)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;
        public CompareV3Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
        }

        public CompareV3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {
        }

        protected override void MakeIO() {
            m_VectorAInput = Inputs[0];
            m_VectorAInput.DisplayName = "a";
            m_VectorBInput = Inputs[1];
            m_VectorBInput.DisplayName = "b";
            m_DistanceOutput = Outputs[0] as BoolOutput;
            m_DistanceOutput.DisplayName = "result";
            m_DistanceOutput.SetGetValueFunc(Compare);
        }

        /// <summary>
        /// As in the Vector2 node, an unconnected side gives false and otherwise Unity's tolerant
        /// Vector3 == decides. So (1,2,3) equals itself, but (1,2,3) against (1,2,3.1) is false
        /// because that gap is far beyond the tolerance.
        /// </summary>
        private bool Compare() {
            if (!m_VectorAInput.HasValidConnection() || !m_VectorBInput.HasValidConnection()) {
                return false;
            }
            return m_VectorAInput.GetVector3() == m_VectorBInput.GetVector3();
        }

        static CompareV3Node() {
            List<NodeFactory.VarType> inputs = new List<NodeFactory.VarType>();
            inputs.Add(NodeFactory.VarType.Vector3);
            inputs.Add(NodeFactory.VarType.Vector3);
            m_InputTypes = inputs;
            List<NodeFactory.VarType> outputs = new List<NodeFactory.VarType>();
            outputs.Add(NodeFactory.VarType.Bool);
            m_OutputTypes = outputs;
        }
    }

    /// <summary>
    /// Four-component equality node with the same structure and guard.
    /// </summary>
    public class CompareV4Node : NodeBase, INodeBase {
        static List<NodeFactory.VarType> m_InputTypes;
        static List<NodeFactory.VarType> m_OutputTypes;
        InputBase m_VectorAInput;
        InputBase m_VectorBInput;
        BoolOutput m_DistanceOutput;
        public static string NODE_GUID => "1e219bd5-7ab5-40ba-8029-ef9235243d0a";
        public static string NODE_CLASS_NAME => "Compare (x,y,z,w) == (x,y,z,w)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;
        public CompareV4Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
        }

        public CompareV4Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {
        }

        protected override void MakeIO() {
            m_VectorAInput = Inputs[0];
            m_VectorAInput.DisplayName = "a";
            m_VectorBInput = Inputs[1];
            m_VectorBInput.DisplayName = "b";
            m_DistanceOutput = Outputs[0] as BoolOutput;
            m_DistanceOutput.DisplayName = "result";
            m_DistanceOutput.SetGetValueFunc(Compare);
        }

        /// <summary>
        /// Guarded like the other vector compares. Unity's Vector4 == also allows a tiny
        /// difference, so results can differ from checking each component with exact float ==.
        /// </summary>
        private bool Compare() {
            if (!m_VectorAInput.HasValidConnection() || !m_VectorBInput.HasValidConnection()) {
                return false;
            }
            return m_VectorAInput.GetVector4() == m_VectorBInput.GetVector4();
        }

        static CompareV4Node() {
            List<NodeFactory.VarType> inputs = new List<NodeFactory.VarType>();
            inputs.Add(NodeFactory.VarType.Vector4);
            inputs.Add(NodeFactory.VarType.Vector4);
            m_InputTypes = inputs;
            List<NodeFactory.VarType> outputs = new List<NodeFactory.VarType>();
            outputs.Add(NodeFactory.VarType.Bool);
            m_OutputTypes = outputs;
        }
    }

    /// <summary>
    /// Outputs the straight-line distance between two Vector2 inputs as a float.
    /// </summary>
    public class DistanceBetweenV2Node : NodeBase, INodeBase {
        static List<NodeFactory.VarType> m_InputTypes;
        static List<NodeFactory.VarType> m_OutputTypes;
        InputBase m_VectorAInput;
        InputBase m_VectorBInput;
        FloatOutput m_DistanceOutput;
        public static string NODE_GUID => "7feca2c4-7dd0-4a7a-9e87-5eb45e75d941";
        public static string NODE_CLASS_NAME => "Distance (x,y) to (x,y)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;
        public DistanceBetweenV2Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
        }

        public DistanceBetweenV2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {
        }

        protected override void MakeIO() {
            m_VectorAInput = Inputs[0];
            m_VectorAInput.DisplayName = "a";
            m_VectorBInput = Inputs[1];
            m_VectorBInput.DisplayName = "b";
            m_DistanceOutput = Outputs[0] as FloatOutput;
            m_DistanceOutput.DisplayName = "distance";
            m_DistanceOutput.SetGetValueFunc(CalcDistance);
        }

        /// <summary>
        /// Returns 0f when either input is unconnected, which downstream nodes cannot tell apart
        /// from two identical points. The Vector2 values convert implicitly to Vector3 with z set
        /// to 0, so Vector3.Distance gives the plain 2D distance: a = (0,0) and b = (3,4) yield 5.
        /// </summary>
        private float CalcDistance() {
            if (!m_VectorAInput.HasValidConnection() || !m_VectorBInput.HasValidConnection()) {
                return 0f;
            }
            return Vector3.Distance(m_VectorAInput.GetVector2(), m_VectorBInput.GetVector2());
        }

        /// <summary>
        /// Two Vector2 inputs and a Float output, matching the FloatOutput cast in MakeIO.
        /// </summary>
        static DistanceBetweenV2Node() {
            List<NodeFactory.VarType> inputs = new List<NodeFactory.VarType>();
            inputs.Add(NodeFactory.VarType.Vector2);
            inputs.Add(NodeFactory.VarType.Vector2);
            m_InputTypes = inputs;
            List<NodeFactory.VarType> outputs = new List<NodeFactory.VarType>();
            outputs.Add(NodeFactory.VarType.Float);
            m_OutputTypes = outputs;
        }
    }
    /// <summary>
    /// Distance node for Vector3 inputs, otherwise built like the Vector2 one.
    /// </summary>
    public class DistanceBetweenV3Node : NodeBase, INodeBase {
        static List<NodeFactory.VarType> m_InputTypes;
        static List<NodeFactory.VarType> m_OutputTypes;
        InputBase m_VectorAInput;
        InputBase m_VectorBInput;
        FloatOutput m_DistanceOutput;
        public static string NODE_GUID => "4a863ced-d611-49fc-8489-eceb8589a5e1";
        public static string NODE_CLASS_NAME => "Distance (x,y,z) to (x,y,z)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;
        public DistanceBetweenV3Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
        }

        public DistanceBetweenV3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {
        }

        protected override void MakeIO() {
            m_VectorAInput = Inputs[0];
            m_VectorAInput.DisplayName = "a";
            m_VectorBInput = Inputs[1];
            m_VectorBInput.DisplayName = "b";
            m_DistanceOutput = Outputs[0] as FloatOutput;
            m_DistanceOutput.DisplayName = "distance";
            m_DistanceOutput.SetGetValueFunc(CalcDistance);
        }

        /// <summary>
        /// Same 0f fallback for a missing connection. With a = (0,0,0) and b = (1,2,2) the result
        /// is sqrt(1 + 4 + 4) = 3.
        /// </summary>
        private float CalcDistance() {
            if (!m_VectorAInput.HasValidConnection() || !m_VectorBInput.HasValidConnection()) {
                return 0f;
            }
            return Vector3.Distance(m_VectorAInput.GetVector3(), m_VectorBInput.GetVector3());
        }

        static DistanceBetweenV3Node() {
            List<NodeFactory.VarType> inputs = new List<NodeFactory.VarType>();
            inputs.Add(NodeFactory.VarType.Vector3);
            inputs.Add(NodeFactory.VarType.Vector3);
            m_InputTypes = inputs;
            List<NodeFactory.VarType> outputs = new List<NodeFactory.VarType>();
            outputs.Add(NodeFactory.VarType.Float);
            m_OutputTypes = outputs;
        }
    }

    /// <summary>
    /// Computes the dot product of two Vector2 inputs as a float.
    /// </summary>
    public class DotProductV2Node : NodeBase, INodeBase {
        static List<NodeFactory.VarType> m_InputTypes;
        static List<NodeFactory.VarType> m_OutputTypes;
        InputBase m_AVector2;
        InputBase m_BVector2;
        FloatOutput m_ResultOutput;
        public static string NODE_GUID => "12d70369-d52a-4c4d-8ab2-6127394e3792";
        public static string NODE_CLASS_NAME => "(x,y)*(x,y)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;
        public DotProductV2Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
        }

        public DotProductV2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {
        }

        protected override void MakeIO() {
            m_AVector2 = Inputs[0];
            m_AVector2.DisplayName = "a";
            m_BVector2 = Inputs[1];
            m_BVector2.DisplayName = "b";
            m_ResultOutput = Outputs[0] as FloatOutput;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        /// <summary>
        /// No connection check is made, so the value depends entirely on what GetVector2 returns
        /// for each input. For a = (1,2) and b = (3,4) the result is 1*3 + 2*4 = 11; perpendicular
        /// vectors such as (1,0) and (0,1) give 0.
        /// </summary>
        private float Calc() {
            Vector2 a = m_AVector2.GetVector2();
            Vector2 b = m_BVector2.GetVector2();
            return Vector2.Dot(a, b);
        }

        static DotProductV2Node() {
            List<NodeFactory.VarType> inputs = new List<NodeFactory.VarType>();
            inputs.Add(NodeFactory.VarType.Vector2);
            inputs.Add(NodeFactory.VarType.Vector2);
            m_InputTypes = inputs;
            List<NodeFactory.VarType> outputs = new List<NodeFactory.VarType>();
            outputs.Add(NodeFactory.VarType.Float);
            m_OutputTypes = outputs;
        }
    }

    /// <summary>
    /// Dot product node for Vector3 inputs, built like the Vector2 one.
    /// </summary>
    public class DotProductV3Node : NodeBase, INodeBase {
        static List<NodeFactory.VarType> m_InputTypes;
        static List<NodeFactory.VarType> m_OutputTypes;
        InputBase m_AVector3;
        InputBase m_BVector3;
        FloatOutput m_ResultOutput;
        public static string NODE_GUID => "cfa95a84-9927-45d4-af84-46ca01ff172d";
        public static string NODE_CLASS_NAME => "(x,y,z)*(x,y,z)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;
        public DotProductV3Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
        }

        public DotProductV3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {
        }

        protected override void MakeIO() {
            m_AVector3 = Inputs[0];
            m_AVector3.DisplayName = "a";
            m_BVector3 = Inputs[1];
            m_BVector3.DisplayName = "b";
            m_ResultOutput = Outputs[0] as FloatOutput;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        /// <summary>
        /// Same unguarded reads as the Vector2 version. a = (1,2,3) and b = (4,5,6) give 4 + 10 +
        /// 18 = 32.
        /// </summary>
        private float Calc() {
            Vector3 a = m_AVector3.GetVector3();
            Vector3 b = m_BVector3.GetVector3();
            return Vector3.Dot(a, b);
        }

        /// <summary>
        /// Two Vector3 inputs and a Float output, matching the FloatOutput cast in MakeIO.
        /// </summary>
        static DotProductV3Node() {
            List<NodeFactory.VarType> inputs = new List<NodeFactory.VarType>();
            inputs.Add(NodeFactory.VarType.Vector3);
            inputs.Add(NodeFactory.VarType.Vector3);
            m_InputTypes = inputs;
            List<NodeFactory.VarType> outputs = new List<NodeFactory.VarType>();
            outputs.Add(NodeFactory.VarType.Float);
            m_OutputTypes = outputs;
        }
    }
}
