/*
 * Exposes one string output whose value is the current local date and time in XML Schema dateTime
 * text, produced by XmlConvert. Both constructors go through MakeIO. A new node gets a fresh
 * output id and an unconnected reference, while a loaded node reuses the identity and connection
 * of its first saved output.
 */
using System;
using System.Xml;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;


namespace WorldBuilder.Nodes
{
  public class IsoDateTimeNode : NodeBase, INodeBase
  {
    private StringOutput m_StringOutput;

    public static string NODE_GUID => "5ae4b120-9e76-4e8e-b1b8-137953a99ad8";
    public static string NODE_CLASS_NAME => "ISO Date and Time";

    public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

    public override string NodeClassName => NODE_CLASS_NAME;

    public IsoDateTimeNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
    {
      MakeIO(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID);
    }

    public IsoDateTimeNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
    {
      MakeIO(nodeFileEntry.Identity, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid);
    }

    private void MakeIO(Guid nodeInstanceGuid, Guid stringOutputId, Guid stringOutputRef)
    {
      // GetDateTimeString is passed as the value source, so the time is taken each time the output
      // is read, not when the node is created.
      m_StringOutput = new StringOutput(NodeTree, nodeInstanceGuid, stringOutputId, GetDateTimeString);
      m_StringOutput.InputReference = stringOutputRef;
      Outputs.Add(m_StringOutput);
    }

    private string GetDateTimeString()
    {
      // Reads DateTime.Now on every call, so two reads a moment apart can return different
      // strings.
      return XmlConvert.ToString(DateTime.Now);
    }


  }
}
