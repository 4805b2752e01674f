/*
 * Provides a boolean graph node that can act as a setter with one Bool input, a getter with one
 * Bool output holding a stored value, or both, depending on IsSetter and IsGetter. Both
 * constructors set literal variable mode and pass port identities to MakeIO. A new node gets fresh
 * port GUIDs, unconnected references and false. A loaded node takes identities, connection GUIDs
 * and the stored value from its file entry.
 */
using System;
namespace WorldBuilder.Nodes
{
    public class BoolNode : NodeBase, INodeBase
    {
        /// <summary>
        /// Fixed class identity; NodeClassGuid parses this string on every read rather than caching
        /// a Guid.
        /// </summary>
        public static string NODE_GUID { get { return "2fbfaade-e116-4c28-9999-1c24e8fdfb2b"; } }
        public static string NODE_CLASS_NAME { get { return "Boolean"; } }

        private Nodes.IO.BoolOutput m_BoolOutput;
        private Nodes.IO.InputBase m_BoolInput;

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        #region Constructors

        public BoolNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid) 
        {
            VariableMode = VarMode.literal;

            MakeIO(
                nodeInstanceGuid,
                false,
                Guid.NewGuid(),
                NodeTree.INVALID_GUID,
                Guid.NewGuid(),
                NodeTree.INVALID_GUID);
        }

        public BoolNode(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = VarMode.literal;

            // The stored value is looked up in the file's BoolList by the output port's identity,
            // so only getters read one; others fall back to false. Setter data comes from
            // Inputs[0] and getter data from Outputs[0]; a side the node lacks gets INVALID_GUID.
            MakeIO(
                nodeFileEntry.Identity,
                IsGetter ? nodeFile.BoolList[nodeFileEntry.Outputs[0].Identity] : false,
                IsSetter ? nodeFileEntry.Inputs[0].Identity : NodeTree.INVALID_GUID,
                IsSetter ? nodeFileEntry.Inputs[0].ConnectionGuid : NodeTree.INVALID_GUID,
                IsGetter ? nodeFileEntry.Outputs[0].Identity : NodeTree.INVALID_GUID,
                IsGetter ? nodeFileEntry.Outputs[0].ConnectionGuid : NodeTree.INVALID_GUID);
        }

        #endregion

        #region MakeIO
        /// <summary>
        /// Creates only the ports the node's mode calls for. Each port gets its own id and the GUID
        /// of the port it was wired to, which is INVALID_GUID when unconnected.
        /// </summary>
        private void MakeIO(Guid nodeInstanceGuid, bool boolValue, Guid inputId, Guid inputRef, Guid outputId, Guid outputRef)
        {
            if (IsSetter)
            {
                m_BoolInput = new Nodes.IO.InputBase(NodeTree, nodeInstanceGuid, inputId, "Boolean", NodeFactory.VarType.Bool, SYMBOL_CIRCLE_FILLED);
                m_BoolInput.OutputReference = inputRef;
                Inputs.Add(m_BoolInput);
            }
            if (IsGetter)
            {                
                m_BoolOutput = new Nodes.IO.BoolOutput(NodeTree, nodeInstanceGuid, outputId, null, true, "Boolean");
                m_BoolOutput.BoolValue = boolValue;
                m_BoolOutput.InputReference = outputRef;
                Outputs.Add(m_BoolOutput);
            }
            // Title editing is enabled whichever ports were created.
            CanEditTitle = true;
        }
        #endregion


        #region NodebasePublicMethods
        public override void InsertVisual(NodeTreeVisualizer visualizer, UnityEngine.UIElements.VisualElement root, UnityEngine.Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);

            // The stored value is pushed into the value control without a change notification, so
            // drawing the node raises no value-change callback.
            if (IsEditable)
            {
                m_BoolOutput.SetValueWithoutNotify(m_BoolOutput.BoolValue);
            }
        }

        #endregion
    }

}
