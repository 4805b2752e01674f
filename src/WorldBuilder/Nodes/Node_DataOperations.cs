/*
 * Data nodes that derive values from their inputs. Three splitters break a Vector2, Vector3 or
 * Vector4 into float components, and CombineTextNode joins two texts. Each class passes static
 * type lists to the base constructor. Its MakeIO override then indexes Inputs and Outputs as ports
 * that already exist, names them and installs value functions on the outputs. Nothing is computed
 * up front; each output recomputes from its inputs when its value is requested.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WorldBuilder.Nodes;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Turns one Vector2 into its x and y floats, each computed on demand from the input.
    /// </summary>
    public class SplitVector2Node : NodeBase, INodeBase
    {
        public static string NODE_GUID { get; } = "6d1b82af-7d66-4d2b-88a9-11b2077d4778";
        public static string NODE_CLASS_NAME { get; } = "Split (x,y)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// Shared by every instance and exposed through InputTypes and OutputTypes. There is one
        /// entry per port, in port order, so each index used in MakeIO has to line up with these
        /// lists.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>() {NodeFactory.VarType.Vector2};
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>() {NodeFactory.VarType.Float, NodeFactory.VarType.Float};
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        private InputBase m_ValueInput;
        private FloatOutput m_XValueOutput;
        private FloatOutput m_YValueOutput;


        /// <summary>
        /// The null takes the place of the saved entry that the load constructor below passes; both
        /// constructors use the same type lists.
        /// </summary>
        public SplitVector2Node(NodeTree nodeTree, Guid nodeInstanceGuid):base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {

        }

        public SplitVector2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, 
            nodeFileEntry.Identity,
            nodeFileEntry,
            m_InputTypes,
            m_OutputTypes
            )
        {

        }


        protected override void MakeIO()
        {
            // Inputs[0] corresponds to the single Vector2 entry of m_InputTypes.
            m_ValueInput = Inputs[0];
            m_ValueInput.DisplayName = "value";
            
            // The as-cast assumes the port built for each Float entry is a FloatOutput. If it is
            // not, the cast gives null and the next line throws NullReferenceException.
            m_XValueOutput = Outputs[0] as FloatOutput;
            m_XValueOutput.DisplayName = "x";
            // Stores the method rather than a value, so x follows the input on every read. For
            // example, input (3, 4) gives x = 3 and y = 4, and each read calls GetVector2 on its
            // own.
            m_XValueOutput.SetGetValueFunc(GetXCoordinate);
            
            m_YValueOutput = Outputs[1] as FloatOutput;
            m_YValueOutput.DisplayName = "y";
            m_YValueOutput.SetGetValueFunc(GetYCoordinate);
        }

        private float GetXCoordinate()
        {
            return m_ValueInput.GetVector2().x;
        }

        private float GetYCoordinate()
        {
            return m_ValueInput.GetVector2().y;
        }
    }

    /// <summary>
    /// Same layout as SplitVector2Node, with one Vector3 input and three Float outputs.
    /// </summary>
    public class SplitVector3Node : NodeBase, INodeBase
    {
        public static string NODE_GUID { get; } = "56d796ac-1854-4cf2-9d1a-dac575edf657";
        public static string NODE_CLASS_NAME { get; } = "Split (x,y,z)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;

        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>() {NodeFactory.VarType.Vector3};

        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
            {NodeFactory.VarType.Float, NodeFactory.VarType.Float, NodeFactory.VarType.Float};
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        private InputBase m_ValueInput;
        private FloatOutput m_XValueOutput;
        private FloatOutput m_YValueOutput;
        private FloatOutput m_ZValueOutput;


        public SplitVector3Node(NodeTree nodeTree, Guid nodeInstanceGuid):base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {

        }

        public SplitVector3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, 
            nodeFileEntry.Identity,
            nodeFileEntry,
            m_InputTypes,
            m_OutputTypes
            )
        {

        }


        protected override void MakeIO()
        {
            m_ValueInput = Inputs[0];
            m_ValueInput.DisplayName = "value";
            
            m_XValueOutput = Outputs[0] as FloatOutput;
            m_XValueOutput.DisplayName = "x";
            m_XValueOutput.SetGetValueFunc(GetXCoordinate);
            
            m_YValueOutput = Outputs[1] as FloatOutput;
            m_YValueOutput.DisplayName = "y";
            m_YValueOutput.SetGetValueFunc(GetYCoordinate);
            
            // For example, input (1, 2, 3) gives x = 1, y = 2 and z = 3, and each output pulls the
            // vector afresh.
            m_ZValueOutput = Outputs[2] as FloatOutput;
            m_ZValueOutput.DisplayName = "z";
            m_ZValueOutput.SetGetValueFunc(GetZCoordinate);
        }

        private float GetXCoordinate()
        {
            return m_ValueInput.GetVector3().x;
        }

        private float GetYCoordinate()
        {
            return m_ValueInput.GetVector3().y;
        }

        private float GetZCoordinate()
        {
            return m_ValueInput.GetVector3().z;
        }

    }

    /// <summary>
    /// One Vector4 input and four Float outputs. MakeIO maps Outputs 0, 1, 2 and 3 to x, y, z and
    /// w.
    /// </summary>
    public class SplitVector4Node : NodeBase, INodeBase
    {
        public static string NODE_GUID { get; } = "b59c6f3c-2cf0-4f48-afbc-7940d4ce9aab";
        public static string NODE_CLASS_NAME { get; } = "Split (x,y,z,w)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;

        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Vector4};

        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
            { NodeFactory.VarType.Float, NodeFactory.VarType.Float, NodeFactory.VarType.Float, NodeFactory.VarType.Float };
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        private InputBase m_ValueInput;
        private FloatOutput m_XValueOutput;
        private FloatOutput m_YValueOutput;
        private FloatOutput m_ZValueOutput;
        private FloatOutput m_WValueOutput;


        public SplitVector4Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {

        }

        public SplitVector4Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, 
            nodeFileEntry.Identity,
            nodeFileEntry,
            m_InputTypes,
            m_OutputTypes
            )
        {

        }


        protected override void MakeIO()
        {
            m_ValueInput = Inputs[0];
            m_ValueInput.DisplayName = "value";
            
            m_XValueOutput = Outputs[0] as FloatOutput;
            m_XValueOutput.DisplayName = "x";
            m_XValueOutput.SetGetValueFunc(GetXCoordinate);
            
            m_YValueOutput = Outputs[1] as FloatOutput;
            m_YValueOutput.DisplayName = "y";
            m_YValueOutput.SetGetValueFunc(GetYCoordinate);
            
            m_ZValueOutput = Outputs[2] as FloatOutput;
            m_ZValueOutput.DisplayName = "z";
            m_ZValueOutput.SetGetValueFunc(GetZCoordinate);
            
            // w comes from the fourth component, so input (1, 2, 3, 4) gives w = 4.
            m_WValueOutput = Outputs[3] as FloatOutput;
            m_WValueOutput.DisplayName = "w";
            m_WValueOutput.SetGetValueFunc(GetWCoordinate);
        }

        private float GetXCoordinate()
        {
            return m_ValueInput.GetVector4().x;
        }

        private float GetYCoordinate()
        {
            return m_ValueInput.GetVector4().y;
        }

        private float GetZCoordinate()
        {
            return m_ValueInput.GetVector4().z;
        }

        private float GetWCoordinate()
        {
            return m_ValueInput.GetVector4().w;
        }

    }

    /// <summary>
    /// Joins two text inputs into one string output, computed on demand.
    /// </summary>
    public class CombineTextNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get; } = "b744448c-bab8-464f-8f9f-d90ee74fc366";
        public static string NODE_CLASS_NAME { get; } = "Combine Text";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;
        
        /// <summary>
        /// Both ports are String-typed; m_CompatibleTypes widens what may be connected to them.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.String,  NodeFactory.VarType.String };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.String };
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        private InputBase m_Part1Input;
        private InputBase m_Part2Input;
        private StringOutput m_Result;
        
        /// <summary>
        /// One static list handed to both inputs of every instance. Non-string values connected
        /// there are read through GetString in Combine.
        /// </summary>
        private static List<NodeFactory.VarType> m_CompatibleTypes = new List<NodeFactory.VarType>()
        {
            NodeFactory.VarType.GameObject,
            NodeFactory.VarType.Float,
            NodeFactory.VarType.Bool,
            NodeFactory.VarType.Int,
            NodeFactory.VarType.Vector2,
            NodeFactory.VarType.Vector3,
            NodeFactory.VarType.Vector4,
        };

        public CombineTextNode(NodeTree nodeTree, Guid nodeInstanceGuid):base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {

        }

        public CombineTextNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, 
            nodeFileEntry.Identity,
            nodeFileEntry,
            m_InputTypes,
            m_OutputTypes
            )
        {

        }

        protected override void MakeIO()
        {
            m_Part1Input = Inputs[0];
            m_Part1Input.DisplayName = "part 1";
            m_Part1Input.CompatibleTypes = m_CompatibleTypes;
            m_Part2Input = Inputs[1];
            m_Part2Input.DisplayName = "part 2";
            m_Part2Input.CompatibleTypes = m_CompatibleTypes;
            
            m_Result = Outputs[0] as StringOutput;
            m_Result.DisplayName = "result";
            m_Result.SetGetValueFunc(Combine);
        }

        private string Combine()
        {
            // Plain concatenation with no separator, so "ab" and "cd" give "abcd". Each part's
            // text comes from GetString, so a connected number or vector appears in whatever form
            // that returns.
            return m_Part1Input.GetString() + m_Part2Input.GetString();
        }
    }

}
