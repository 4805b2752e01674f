/*
 * Float node that gets a Float input, a Float output holding a stored number, or both, depending
 * on IsSetter and IsGetter. Both constructors set literal mode, let MakeIO create the ports and
 * enable title editing. New nodes start at 0 with fresh, unconnected port identities. Loaded nodes
 * read their identities and connections from the file entry, and getters also read their value
 * from FloatList, keyed by the output identity.
 */
using System;using System.Globalization;

namespace WorldBuilder.Nodes
{
    public class FloatNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "75e02e6c-1985-41ac-8290-fa7666209b61"; } }
        public static string NODE_CLASS_NAME { get { return "Float"; } }

        private Nodes.IO.FloatOutput m_FloatOutput;
        private Nodes.IO.InputBase m_FloatInput;

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        #region Constructors
        public FloatNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid) 
        {
            VariableMode = VarMode.literal;
            MakeIO(
                nodeInstanceGuid,
                0f,
                Guid.NewGuid(),
                NodeTree.INVALID_GUID,
                Guid.NewGuid(),
                NodeTree.INVALID_GUID);
            CanEditTitle = true;
        }

        public FloatNode(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = VarMode.literal;
            // Setter data is read from Inputs[0] and getter data from Outputs[0]; a side the node
            // lacks gets INVALID_GUID and a value of 0.
            MakeIO(
                nodeFileEntry.Identity,
                IsGetter ? nodeFile.FloatList[nodeFileEntry.Outputs[0].Identity] : 0f,
                IsSetter ? nodeFileEntry.Inputs[0].Identity : NodeTree.INVALID_GUID,
                IsSetter ? nodeFileEntry.Inputs[0].ConnectionGuid : NodeTree.INVALID_GUID,
                IsGetter ? nodeFileEntry.Outputs[0].Identity : NodeTree.INVALID_GUID,
                IsGetter ? nodeFileEntry.Outputs[0].ConnectionGuid : NodeTree.INVALID_GUID);
            CanEditTitle = true;
        }

        #endregion

        #region MakeIO
        /// <summary>
        /// Each port records the GUID of the port it was wired to, which is INVALID_GUID when
        /// unconnected.
        /// </summary>
        private void MakeIO(Guid nodeInstanceGuid, float v, Guid floatInputId, Guid floatInputRef, Guid floatOutputId, Guid floatOutputRef)
        {
            if (IsSetter)
            {
                m_FloatInput = new Nodes.IO.InputBase(NodeTree, nodeInstanceGuid, floatInputId, "Float", NodeFactory.VarType.Float, SYMBOL_CIRCLE_FILLED);
                m_FloatInput.OutputReference = floatInputRef ;
                Inputs.Add(m_FloatInput);
            }
            
            if(IsGetter)
            {
                // IsEditable is passed through here; InsertVisual uses the output's TextField only
                // when the same flag is true.
                m_FloatOutput = new Nodes.IO.FloatOutput(NodeTree, nodeInstanceGuid, floatOutputId, null, IsEditable);
                m_FloatOutput.InputReference = floatOutputRef;
                m_FloatOutput.FloatValue = v;
                Outputs.Add(m_FloatOutput);
            }
        }
        #endregion
        #region NodebasePublicMethods
        public override void InsertVisual(NodeTreeVisualizer visualizer, UnityEngine.UIElements.VisualElement root, UnityEngine.Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);

            if (IsEditable)
            {
                // The text is formatted with the invariant culture, so 1.5 shows as "1.5" rather
                // than "1,5" under locales with a decimal comma. SetValueWithoutNotify keeps this
                // from raising a change callback.
                m_FloatOutput.TextField.SetValueWithoutNotify(m_FloatOutput.FloatValue.ToString(CultureInfo.InvariantCulture));
            }
        }
        #endregion
    }
}
