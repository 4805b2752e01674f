/*
 * Node that writes a value to the Unity console when flow reaches it, then calls Run. MakeIO
 * builds three ports: a flow input, a "text" input and a flow output. The flow input's RunAction
 * hook points at this node's RunAction. Both constructors go through MakeIO. One gives it fresh
 * port ids with unconnected references. The other gives it ids and connections read back from a
 * saved entry.
 */
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using Action = System.Action;
using Guid = System.Guid;

namespace WorldBuilder.Nodes
{
    public class DebugNode:NodeBase, INodeBase
    {
        public static string NODE_GUID { get; } = "a3a75ccb-ebd1-46a7-934d-d4243280a056";
        public static string NODE_CLASS_NAME { get; } = "Debug";
        public override System.Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;
        
        private InputBase m_StringInput;
        private OutputBase m_FlowOutput;
        
        public DebugNode(NodeTree nodeTree, Guid nodeInstanceGuid):base(nodeTree, nodeInstanceGuid)
        {
            // For a new node, each of the three ports gets a fresh GUID and NodeTree.INVALID_GUID
            // as its connection, so it starts unconnected.
            MakeIO(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }
        
        public DebugNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // Loading relies on the port order in MakeIO: Inputs[0] is flow, Inputs[1] is text and
            // Outputs[0] is flow. A saved entry with fewer ports throws on indexing.
            MakeIO(nodeFileEntry.Identity,nodeFileEntry.Inputs[0].Identity,nodeFileEntry.Inputs[0].ConnectionGuid,nodeFileEntry.Inputs[1].Identity,nodeFileEntry.Inputs[1].ConnectionGuid, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid);
        }
        
        private void MakeIO(Guid nodeInstanceGuid, Guid flowInputId, Guid flowInputRef, Guid stringInputId, Guid stringInputRef,
            Guid flowOutputId, Guid flowOutputRef)
        {
            var flowInput = new InputBase(NodeTree, 
                nodeInstanceGuid, 
                flowInputId, 
                "",
                NodeFactory.VarType.Flow,
                SYMBOL_FLOW);
            flowInput.OutputReference = flowInputRef;
            // Invoking the flow input runs this node's RunAction.
            flowInput.RunAction = RunAction;
            Inputs.Add(flowInput);
            
            m_StringInput = new InputBase(NodeTree, 
                nodeInstanceGuid, 
                stringInputId, 
                "text",
                NodeFactory.VarType.String,
                SYMBOL_CIRCLE_FILLED);
            // Lets non-string values be wired to the text input; RunAction reads them through
            // GetString.
            m_StringInput.CompatibleTypes = new()
            {
                NodeFactory.VarType.GameObject,
                NodeFactory.VarType.Float,
                NodeFactory.VarType.Bool,
                NodeFactory.VarType.Int,
                NodeFactory.VarType.Vector2,
                NodeFactory.VarType.Vector3,
                NodeFactory.VarType.Vector4,
            };
            m_StringInput.OutputReference = stringInputRef;
            Inputs.Add(m_StringInput);
            
            m_FlowOutput = new OutputBase(NodeTree, 
                nodeInstanceGuid, 
                flowOutputId, 
                "",
                NodeFactory.VarType.Flow,
                SYMBOL_FLOW);
            m_FlowOutput.InputReference = flowOutputRef;
            Outputs.Add(m_FlowOutput);

        }
        
        public void RunAction()
        {
            Debug.Log(m_StringInput.GetString());
            // The log call comes before Run, so the message is written before whatever Run
            // triggers.
            Run();
        }
    }
}
