/*
 * Implements a graph node that fires whenever a particular integer signal changes value. Both
 * constructors go through MakeIO, which builds a flow output and two int outputs, then subscribes
 * OnValueChanged to the signal found by GUID in SignalsManager. On a change, the handler stores
 * the old and new values, which the int outputs read back through GetOldValue and GetNewValue, and
 * then runs the node. DestroyNode removes the subscription, and GetExtraData saves the signal GUID
 * so the file constructor can restore the link.
 */
using System;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using UnityEngine.UIElements;
using WorldBuilder.Signals;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    public class IntSignalEventNode : NodeBase, INodeBase
    {
        #region Fields
        private OutputBase  m_FlowOutput;
        private IntOutput   m_OldValueOutput;
        private IntOutput   m_NewValueOutput;
        private Guid        m_VarGuid;
        private int         m_OldValue;
        private int         m_NewValue;
        #endregion
        #region Properties
        public static string NODE_GUID => "107d35e7-2884-476c-9ecf-583e5e4645e2";
        public static string NODE_CLASS_NAME => "Int Signal Event";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static bool IsSearchable => false;

        #endregion
        #region Constructors
        /// <summary>
        /// A newly created node gets a fresh GUID for itself and for each output, and INVALID_GUID
        /// marks each output as not yet connected.
        /// </summary>
        public IntSignalEventNode( NodeTree nodeTree, Guid varGuid )
            : base( nodeTree, Guid.NewGuid() ) 
        {
            m_VarGuid = varGuid;
            
            MakeIO( NodeInstanceGuid, varGuid,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID
            );
        }


        public IntSignalEventNode( NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry )
            : base( nodeTree, nodeFileEntry.Identity )
        {
            // The signal GUID is kept as text in the file's string list, found through
            // ExtraDataStringId; when that id is INVALID_GUID, the text of Guid.Empty is parsed
            // instead.
            string varGuidString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[ nodeFileEntry.ExtraDataStringId ] : Guid.Empty.ToString();
            m_VarGuid = Guid.Parse( varGuidString );

            // Saved outputs are read by position, so index 0 must be the flow output, 1 the old
            // value and 2 the new value, matching the order in which MakeIO adds them.
            MakeIO( nodeFileEntry.Identity,
                m_VarGuid,
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid, // flow
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid, // old value
                nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid // new value
            );
        }

        void MakeIO(
            Guid    nodeInstanceGuid,
            Guid    varGuid,
            Guid    flowOutputId, Guid flowOutputRef,
            Guid    oldValueOutputId, Guid oldValueOutputRef,
            Guid    newValueOutputId, Guid newValueOutputRef
            )
        {
            m_FlowOutput = new OutputBase( NodeTree, nodeInstanceGuid, flowOutputId, "On Value Changed", NodeFactory.VarType.Flow, SYMBOL_FLOW );
            if ( m_FlowOutput != null )
            {
                m_FlowOutput.InputReference = flowOutputRef;
                Outputs.Add( m_FlowOutput );
            }

            m_OldValueOutput = new IntOutput( NodeTree, nodeInstanceGuid, oldValueOutputId, GetOldValue, false );
            if (  m_OldValueOutput != null )
            {
                m_OldValueOutput.InputReference = oldValueOutputRef;
                m_OldValueOutput.DisplayName = "Old Value";
                Outputs.Add( m_OldValueOutput );
            }

            m_NewValueOutput = new IntOutput( NodeTree, nodeInstanceGuid, newValueOutputId, GetNewValue, false );
            if ( m_NewValueOutput != null )
            {
                m_NewValueOutput.InputReference = newValueOutputRef;
                m_NewValueOutput.DisplayName = "New Value";
                Outputs.Add( m_NewValueOutput );
            }

            // If no IntSignal exists for this GUID, the node is marked invalid and the constructor
            // throws, so no usable node is produced.
            var     signal = SignalsManager.Instance.GetValueByGuid( varGuid ) as IntSignal;
            if ( signal != null )
            {
                signal.OnValueChanged += OnValueChanged;
            }
            else
            {
                m_IsValid = false;
                throw new Exception( string.Format( "SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid ) );
            }
        }

        /// <summary>
        /// Only refreshes m_IsValid from a fresh lookup; it never subscribes to a signal that
        /// appears later.
        /// </summary>
        public override bool Validate()
        {
            var     signal = SignalsManager.Instance.GetValueByGuid( m_VarGuid ) as IntSignal;

            m_IsValid = signal != null;

            return m_IsValid;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Unsubscribing stops the signal from calling into a destroyed node; if the signal is
        /// already gone, nothing is removed.
        /// </summary>
        public override void DestroyNode()
        {
            if ( SignalsManager.Instance.GetValueByGuid( m_VarGuid ) is IntSignal signal )
            {
                signal.OnValueChanged -= OnValueChanged;
            }
            base.DestroyNode();
        }

        public override void InsertVisual( NodeTreeVisualizer visualizer, VisualElement root, Vector2 position )
        {
            base.InsertVisual( visualizer, root, position );

            var     signal = SignalsManager.Instance.GetValueByGuid( m_VarGuid ) as IntSignal;
            if ( signal != null )
            {
                // The title shows the signal's name; when the lookup fails, the title set by the
                // base class stays.
                Title = signal.Name;
            }
        }
        public void RunAction()
        {
            Run();
        }
        int GetOldValue()
        {
            return m_OldValue;
        }

        int GetNewValue()
        {
            return m_NewValue;
        }

        /// <summary>
        /// Both values are stored before running, so nodes reading the outputs during that run see
        /// this change: going from 3 to 5 gives Old Value 3 and New Value 5.
        /// </summary>
        void OnValueChanged( int oldValue, int newValue )
        {
            m_OldValue = oldValue;
            m_NewValue = newValue;
            RunAction();
        }

        /// <summary>
        /// Saves the signal GUID as text, which the file constructor parses back.
        /// </summary>
        public override string GetExtraData(NodeFile nodeFile)
        {
            return m_VarGuid.ToString();
        }
        #endregion
    }
}
