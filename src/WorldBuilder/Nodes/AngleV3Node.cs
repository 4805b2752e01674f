/*
 * Computes the unsigned angle between two Vector3 inputs as a float, in degrees or radians as
 * chosen in a dropdown. The static constructor fills type and operation lists once, and every
 * instance shares them and passes them to the base class. The chosen operation name is saved as
 * the node's extra data and restored from the file's string table on load, with "Degree unsigned"
 * as the default. Calc is registered as the output's value function and evaluates both inputs each
 * time it is read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using Worldbuilder.UI;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Nodes.Utils;
using WorldBuilder.UI;

namespace WorldBuilder.Nodes
{
    public class AngleV3Node : NodeBase, INodeBase
    {
        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static string NODE_GUID { get { return "2649127e-4e40-475f-8110-9abc1bf5dd3a"; } }
        public static string NODE_CLASS_NAME { get { return "Angle (x,y,z)"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static AngleV3Node()
        {
            m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Vector3, NodeFactory.VarType.Vector3 };
            m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Float };
            // Only unsigned operations are offered, and Calc has cases for exactly these two
            // names; any other string makes it return 0.
            m_OperationList = new List<string>() { "Degree unsigned", "Radian unsigned" };
        }

        private InputBase m_AVector;
        private InputBase m_BVector;
        private FloatOutput m_ResultOutput;
        private NodeOperationDropdown m_OperationHandler;
        private static List<string> m_OperationList;

        public AngleV3Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
        {
            m_OperationHandler = new NodeOperationDropdown("Degree unsigned", null, null, m_OperationList);
        }

        public AngleV3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
            var operation = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : "Degree unsigned";
            m_OperationHandler = new NodeOperationDropdown(operation, null, null, m_OperationList);
        }

        protected override void MakeIO()
        {
            m_AVector = Inputs[0];
            m_AVector.DisplayName = "a";
            m_BVector = Inputs[1];
            m_BVector.DisplayName = "b";

            m_ResultOutput = Outputs[0] as FloatOutput;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        private float Calc()
        {
            switch (m_OperationHandler.Operation)
            {
                case "Degree unsigned":
                    // Vector3.Angle yields 0..180 degrees whichever vector comes first, so (1,0,0)
                    // and (0,0,1) give 90 either way.
                    return Vector3.Angle(m_AVector.GetVector3(), m_BVector.GetVector3());
                case "Radian unsigned":
                    // Converts degrees by PI/180, so 180 degrees becomes about 3.1416.
                    return Vector3.Angle(m_AVector.GetVector3(), m_BVector.GetVector3()) * Mathf.PI / 180.0f;
                default:
                    break;
            }
            return 0;
        }

        public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);
            m_OperationHandler.InsertVisual(NodeTree.ReferenceProvider.ElementFactory, m_NodeBox);
        }

        public override string GetExtraData(NodeFile nodeFile)
        {
            return m_OperationHandler.Operation;
        }
    }
}
