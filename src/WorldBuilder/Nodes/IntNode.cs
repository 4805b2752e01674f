/*
 * Provides a literal integer node. In getter mode it holds a stored value on an IntOutput. In
 * setter mode it exposes an Int input. New nodes start at 0 with fresh port ids. Loaded nodes take
 * their value from the file's IntList, keyed by the output's identity. When the node is editable,
 * the visual shows the value in a text field.
 */
using System;
using System.Globalization;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using UnityEngine.UIElements;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    public class IntNode : NodeBase, INodeBase
    {
        #region Fields
        private IntOutput m_IntOutput;
        private InputBase m_IntInput;
        #endregion
        #region Properties
        public static string NODE_GUID => "e8e4f211-b920-40d0-b946-684ca29b84e9";
        public static string NODE_CLASS_NAME => "Number";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        #endregion
        #region Constructors
        public IntNode( NodeTree nodeTree, Guid nodeInstanceGuid )
            : base( nodeTree, nodeInstanceGuid ) 
        {
            // The mode is set before MakeIO, which builds ports according to IsSetter and
            // IsGetter.
            VariableMode = VarMode.literal;
            
            MakeIO( nodeInstanceGuid, 0, 
                Guid.NewGuid(), NodeTree.INVALID_GUID, 
                Guid.NewGuid(), NodeTree.INVALID_GUID
            );
        }


        public IntNode( NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry )
            : base( nodeTree, nodeFileEntry.Identity )
        {
            VariableMode = VarMode.literal;

            // Only the ports for the active modes are read from the entry. An unused input or
            // output gets INVALID_GUID, and a non-getter node gets the value 0.
            MakeIO( nodeFileEntry.Identity, 
                IsGetter ? nodeFile.IntList[ nodeFileEntry.Outputs[0].Identity ] : 0,
                IsSetter ? nodeFileEntry.Inputs[0].Identity : NodeTree.INVALID_GUID, 
                IsSetter ? nodeFileEntry.Inputs[0].ConnectionGuid : NodeTree.INVALID_GUID,
                IsGetter ? nodeFileEntry.Outputs[0].Identity : NodeTree.INVALID_GUID, 
                IsGetter ? nodeFileEntry.Outputs[0].ConnectionGuid : NodeTree.INVALID_GUID
            );
        }

        void MakeIO( Guid nodeInstanceGuid, 
            int intValue, 
            Guid intInputId, Guid intInputRef,
            Guid intOutputId, Guid intOutputRef
            )
        {
            // only create inputs for the setter
            if ( IsSetter )
            {
                m_IntInput = new InputBase( NodeTree, nodeInstanceGuid, intInputId, "Integer", NodeFactory.VarType.Int, SYMBOL_CIRCLE_FILLED );
                if ( m_IntInput != null )
                {
                    m_IntInput.OutputReference = intInputRef;
                    Inputs.Add( m_IntInput );
                }
            }

            if ( IsGetter )
            {
                // Created with a null getter, so the output holds the value assigned to IntValue
                // instead of computing one.
                m_IntOutput = new IntOutput( NodeTree, nodeInstanceGuid, intOutputId, null, true );
                if ( m_IntOutput != null )
                {
                    m_IntOutput.IntValue = intValue;
                    m_IntOutput.InputReference = intOutputRef;
                    Outputs.Add( m_IntOutput );
                    // In getter mode the node's title can be edited.
                    CanEditTitle = true;
                }
            }
        }
        #endregion

        #region Methods
        public override void InsertVisual( NodeTreeVisualizer visualizer, VisualElement root, Vector2 position )
        {
            base.InsertVisual( visualizer, root, position );

            if ( IsEditable )
            {
                // Uses invariant formatting so the text does not depend on the machine's culture.
                // For example, -3 always shows as "-3".
                m_IntOutput.TextField.value = m_IntOutput.IntValue.ToString( CultureInfo.InvariantCulture );
            }
        }
        #endregion
    }
}
