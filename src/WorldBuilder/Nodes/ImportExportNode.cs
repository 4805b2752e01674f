/*
 * Stands in for one end of a connection by holding a single pin whose type and symbol copy the pin
 * it connects to. A new node gets that pin from InitAsSetter (an output that feeds an existing
 * input) or InitAsGetter (an input that reads an existing output). A loaded node rebuilds its pins
 * from a saved entry, and their display names come from the file's string list. Every path
 * subscribes DestroyWhenRefChanged to the pin's reference change. GetExtraData writes the display
 * names back into that list so the loading constructor can find them again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
  /// <summary>
  /// a node that forwards a single input or output connection and destroys itself when that connection is removed
  /// </summary>
  public class ImportExportNode : NodeBase, INodeBase
  {
    /// <summary>
    /// Set by InitAsGetter or by loading an entry with inputs. It stays null otherwise, which
    /// GetExtraData checks.
    /// </summary>
    private InputBase m_GenericInput;
    /// <summary>
    /// Set by InitAsSetter or by loading an entry with outputs. A loaded entry with both inputs and
    /// outputs fills both fields.
    /// </summary>
    private OutputBase m_GenericOutput;

    public static string NODE_GUID => "22f2a0f2-8269-4efe-961d-679a69894f50";
    public static string NODE_CLASS_NAME => "Import/Export";

    public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

    public override string NodeClassName => NODE_CLASS_NAME;

    public ImportExportNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
    {
      CanEditTitle = true;
    }

    public ImportExportNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
    {
      CanEditTitle = true;
      // Only the first saved input is restored. VariableMode has the setter flag OR'd in, so an
      // entry with both an input and an output ends up with both flags.
      if (nodeFileEntry.Inputs.Count > 0)
      {
        NodeFactory.VarType type = nodeFileEntry.Inputs[0].Type;
        VariableMode |= VarMode.setter;
        // The display name is looked up by the input's identity in the string list that
        // GetExtraData fills. A missing key makes the Dictionary indexer throw
        // KeyNotFoundException.
        m_GenericInput = new InputBase(NodeTree, NodeInstanceGuid, nodeFileEntry.Inputs[0].Identity, nodeFile.StringList[nodeFileEntry.Inputs[0].Identity], type, type != NodeFactory.VarType.Flow ? SYMBOL_CIRCLE_FILLED : SYMBOL_FLOW);
        m_GenericInput.OutputReference = nodeFileEntry.Inputs[0].ConnectionGuid;
        m_GenericInput.OnOutputRefChanged += DestroyWhenRefChanged;
        Inputs.Add(m_GenericInput);
      }
      if (nodeFileEntry.Outputs.Count > 0)
      {
        NodeFactory.VarType type = nodeFileEntry.Outputs[0].Type;
        VariableMode |= VarMode.getter;
        // The output is built as an ExportOutput rather than a plain OutputBase, the same as in
        // InitAsSetter.
        m_GenericOutput = new ExportOutput(NodeTree, NodeInstanceGuid, nodeFileEntry.Outputs[0].Identity, nodeFile.StringList[nodeFileEntry.Outputs[0].Identity], type, type != NodeFactory.VarType.Flow ? SYMBOL_CIRCLE_FILLED : SYMBOL_FLOW);
        m_GenericOutput.InputReference = nodeFileEntry.Outputs[0].ConnectionGuid;
        m_GenericOutput.OnInputRefChanged += DestroyWhenRefChanged;
        Outputs.Add(m_GenericOutput);
      }
      Title = nodeFileEntry.Title;
    }

    /// <summary>
    /// Builds the single output that feeds the given input. It copies the input's type, starts with
    /// an empty display name, points its reference at input.InputGuid and names the node after the
    /// destination node. For example, a destination titled "Lamp" gives the title "To Lamp".
    /// Returns the new output.
    /// </summary>
    public OutputBase InitAsSetter(InputBase input, Guid outputId)
    {
      var destinationNode = NodeTree.FindNode(input.OwnerGuid);
      string destinationName = destinationNode.Title;
      NodeFactory.VarType type = input.Type;
      // The condition is written the other way round from the other pins, but it picks the same
      // symbols: flow gets SYMBOL_FLOW, every other type gets the filled circle.
      m_GenericOutput = new ExportOutput(NodeTree, NodeInstanceGuid, outputId, "", type, type == NodeFactory.VarType.Flow ? SYMBOL_FLOW : SYMBOL_CIRCLE_FILLED);
      m_GenericOutput.InputReference = input.InputGuid;
      m_GenericOutput.OnInputRefChanged += DestroyWhenRefChanged;
      Outputs.Add(m_GenericOutput);

      Title = $"To {destinationName}";
      return m_GenericOutput;
    }

    /// <summary>
    /// Mirrors the given output. The new input takes the output's type and display name, references
    /// output.OutputGuid, and the node is titled "From " plus the source node's title. Returns the
    /// new input.
    /// </summary>
    public InputBase InitAsGetter(OutputBase output, Guid inputId)
    {
      var sourceNode = NodeTree.FindNode(output.OwnerGuid);
      string sourceName = sourceNode.Title;
      NodeFactory.VarType type = output.Type;
      m_GenericInput = new InputBase(NodeTree, NodeInstanceGuid, inputId, output.DisplayName, type, type != NodeFactory.VarType.Flow ? SYMBOL_CIRCLE_FILLED : SYMBOL_FLOW);
      m_GenericInput.OutputReference = output.OutputGuid;
      m_GenericInput.OnOutputRefChanged += DestroyWhenRefChanged;
      Inputs.Add(m_GenericInput);

      Title = $"From {sourceName}";
      return m_GenericInput;
    }

    private void DestroyWhenRefChanged(Guid newReference)
    {
      // Only a reference reset to INVALID_GUID destroys the node. Rewiring to another valid GUID
      // keeps it alive.
      if (newReference == NodeTree.INVALID_GUID)
      {
        DestroyNode();
      }
    }

    /// <summary>
    /// Returns null because the node keeps no extra-data string of its own. Its only saved state is
    /// the pin display names, which are stored in the shared string list keyed by pin GUID.
    /// </summary>
    public override string GetExtraData(NodeFile nodeFile)
    {
      if (nodeFile.StringList == null)
      {
        nodeFile.StringList = new Dictionary<Guid, string>();
      }
      if (m_GenericInput != null)
      {
        nodeFile.StringList[m_GenericInput.InputGuid] = m_GenericInput.DisplayName; // In case we did not spawn from the getter/setter.
      }
      if (m_GenericOutput != null)
      {
        nodeFile.StringList[m_GenericOutput.OutputGuid] = m_GenericOutput.DisplayName;
      }
      return null;
    }

  }
}
