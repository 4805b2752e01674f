/*
 * Source node with no inputs: a flow output named "Update" and a float output giving
 * Time.deltaTime, the seconds since the previous frame, read each time the output is evaluated.
 * Both constructors build their outputs through AddIO. A new node gets fresh output identities
 * with no connections, while a loaded node reuses its saved identities and connection targets.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using Worldbuilder.UI;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Nodes.Utils;
using WorldBuilder.UI;

namespace WorldBuilder.Nodes
{
    public class UpdateNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "c2215f54-749a-4216-836b-b2307e5a89ad"; } }
        public static string NODE_CLASS_NAME { get { return "Update"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        public UpdateNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            AddIO(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public UpdateNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // Relies on the saved output order: index 0 is the flow output and index 1 the delta
            // output, the same order AddIO adds them in.
            AddIO(nodeFileEntry.Identity, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
                                          nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid);
        }

        private void AddIO(Guid owner, Guid flowOutId, Guid flowOutConnectId, Guid deltaOutId, Guid deltaOutConnectionId)
        {
            OutputBase flowOut = new OutputBase(NodeTree, owner, flowOutId, "Update", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            flowOut.InputReference = flowOutConnectId;
            Outputs.Add(flowOut);
            var deltaOut = new FloatOutput(NodeTree, owner, deltaOutId, () => { return Time.deltaTime; }, false);
            deltaOut.InputReference = deltaOutConnectionId;
            deltaOut.DisplayName = "delta Seconds";
            Outputs.Add(deltaOut);
        }
    }
}
