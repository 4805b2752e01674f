/*
 * Node that writes to and reads from a BoolSignal held by SignalsManager. The base class builds
 * its ports from two static type lists, each Flow then Bool. MakeIO then takes the ports by
 * position, names them, routes the "Set" flow input to RunAction and gives the Bool output a
 * getter. Triggering Set copies the Bool input into the signal and continues the flow, and reading
 * the output returns the signal's value. The signal GUID is saved as extra data and resolved when
 * the node is constructed, which throws if the signal is missing.
 */
using System;
using System.Collections.Generic;

namespace WorldBuilder.Nodes
{
    public class BoolSignalNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "95cc31a3-f076-4af5-a8d9-b7b9cdb0fca4"; } }
        public static string NODE_CLASS_NAME { get { return "Bool Signal"; } }

        private Nodes.IO.InputBase m_FlowInput;
        private Nodes.IO.InputBase m_BoolInput;

        private Nodes.IO.OutputBase m_FlowOutput;
        private Nodes.IO.BoolOutput m_BoolOutput;

        /// <summary>
        /// Shared by every instance and filled once by the static constructor, which the runtime
        /// runs before any instance constructor passes these lists to the base.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;

        private Guid m_VarGuid;
        private Signals.BoolSignal m_BoolSignal;

        public override Guid NodeClassGuid { get { return Guid.Parse (NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        public static bool IsSearchable { get { return false; } }
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static BoolSignalNode()
        {
            var _input = new List<NodeFactory.VarType>();
            _input.Add(NodeFactory.VarType.Flow);
            _input.Add(NodeFactory.VarType.Bool);
            m_InputTypes = _input;

            var _output = new List<NodeFactory.VarType>();
            _output.Add(NodeFactory.VarType.Flow);
            _output.Add(NodeFactory.VarType.Bool);
            m_OutputTypes = _output;
        }

        /// <summary>
        /// Builds a node for an existing signal with a new instance GUID and no file entry;
        /// FindSignal throws if the GUID has no BoolSignal.
        /// </summary>
        public BoolSignalNode(NodeTree nodeTree, Guid varGuid) : 
            base(nodeTree, Guid.NewGuid(), null, m_InputTypes, m_OutputTypes)
        {
            m_VarGuid = varGuid;
            FindSignal();
        }


        public BoolSignalNode(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry) : 
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
        {
            // Missing extra data falls back to Guid.Empty, after which FindSignal decides whether
            // loading succeeds.
            var varGuidString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : Guid.Empty.ToString();
            m_VarGuid = Guid.Parse(varGuidString);
            FindSignal();
        }


        /// <summary>
        /// Indexes follow the type lists: 0 is Flow and 1 is Bool on both sides, so reordering
        /// those lists changes which port gets which role here.
        /// </summary>
        protected override void MakeIO()
        {
            m_FlowInput = Inputs[0];
            m_FlowInput.DisplayName = "Set";
            m_FlowInput.RunAction = RunAction;
            m_BoolInput = Inputs[1];
            m_BoolInput.DisplayName = "value";

            m_FlowOutput = Outputs[0];
            m_BoolOutput = Outputs[1] as Nodes.IO.BoolOutput;
            m_BoolOutput.DisplayName = "Value";
            m_BoolOutput.SetGetValueFunc(GetValue);
        }

        /// <summary>
        /// Caches the signal reference used by RunAction, GetValue and InsertVisual, and marks the
        /// node invalid before throwing so that state is set even if the caller catches the
        /// exception.
        /// </summary>
        private void FindSignal()
        {
            m_BoolSignal = Signals.SignalsManager.Instance.GetValueByGuid(m_VarGuid) as Signals.BoolSignal;
            if (m_BoolSignal == null)
            {
                m_IsValid = false;
                throw new Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
            }
        }


        /// <summary>
        /// Looks the signal up again rather than relying on the cached reference.
        /// </summary>
        public override bool Validate()
        {
            var boolSignal = Signals.SignalsManager.Instance.GetValueByGuid(m_VarGuid) as Signals.BoolSignal;
            m_IsValid = (boolSignal != null);
            return m_IsValid;
        }


        public override void InsertVisual(NodeTreeVisualizer visualizer, UnityEngine.UIElements.VisualElement root, UnityEngine.Vector2 position)
        {
            base.InsertVisual(visualizer, root, position);

            if (m_BoolSignal != null)
            {
                Title = m_BoolSignal.Name;
            }
        }


        public override string GetExtraData(Worldbuilder.Nodes.FileIO.NodeFile nodeFile)
        {
            return m_VarGuid.ToString();
        }

        private void RunAction()
        {
            // The input is read and written to the signal before Run, so nodes downstream of the
            // flow output see the new value.
            m_BoolSignal?.ChangeValue(m_BoolInput.GetBool());
            Run();
        }

        /// <summary>
        /// Checks the manager on each call, logging an error and returning false when the GUID no
        /// longer resolves; otherwise it reads the reference cached at construction.
        /// </summary>
        private bool GetValue()
        {
            if (Signals.SignalsManager.Instance.GetValueByGuid(m_VarGuid) == null)
            {
                UnityEngine.Debug.LogError(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
                return false;
            }
            return m_BoolSignal.Value;
        }
    }
}
