/*
 * Getter node with one string output that yields newly generated GUID text each time its value is
 * read. The new-node constructor sets getter mode and creates an unconnected output with a fresh
 * id. The load constructor restores the mode, the output id and the connection from the saved
 * entry.
 */
using System;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class GUIDGeneratorNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get; } = "b806533d-4afa-4063-8f5a-926a2f179fef";
        public static string NODE_CLASS_NAME { get; } = "Generate GUID";
        public override System.Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;

        StringOutput m_StringOutput;
        public GUIDGeneratorNode(NodeTree nodeTree, Guid nodeInstanceGuid):base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = VarMode.getter;
            MakeIO(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }
        
        public GUIDGeneratorNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = nodeFileEntry.VarMode;
            MakeIO(nodeFileEntry.Identity,nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid);
        }
        
        private void MakeIO(Guid nodeInstanceGuid, Guid outputId, Guid outputRef)
        {
            // GenerateGUID is stored as the value function rather than a fixed value, so two reads
            // give two different GUIDs.
            m_StringOutput = new StringOutput(NodeTree, nodeInstanceGuid, outputId,
                GenerateGUID) {DisplayName = "GUID"};
            m_StringOutput.InputReference = outputRef;
            Outputs.Add(m_StringOutput);

        }

        private string GenerateGUID()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
