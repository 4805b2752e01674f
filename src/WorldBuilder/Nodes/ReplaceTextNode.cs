/*
 * String node whose result output gives the source text with every occurrence of a key replaced by
 * the replace input's value. The key is typed into a text field that InsertVisual adds to the node
 * box, and it is kept in m_Key. It is saved through GetExtraData and read back from the string
 * list by ExtraDataStringId when loading. The result is computed in Replace each time the output
 * is read.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

namespace WorldBuilder.Nodes
{
  public class ReplaceTextNode : NodeBase, INodeBase
  {
    private InputBase m_SourceInput;
    private InputBase m_ReplaceInput;
    private StringOutput m_ResultOutput;

    private float m_Result;

    /// <summary>
    /// The text to search for. It starts empty on a new node, and an empty key leaves the source
    /// unchanged.
    /// </summary>
    private string m_Key;
    private TextField m_KeyTextField;

    public static string NODE_GUID => "1b273f78-38cd-4c9d-b694-831e7d6af27e";
    public static string NODE_CLASS_NAME => "Replace Text";

    public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

    public override string NodeClassName => NODE_CLASS_NAME;

    public ReplaceTextNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
    {
      m_Key = "";
      MakeIO(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
    }

    public ReplaceTextNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
    {
      // The saved key is looked up by the entry's extra-data string id. A missing id makes the
      // Dictionary indexer throw.
      m_Key = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
      MakeIO(nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid, nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid);

    }

    private void MakeIO(Guid nodeInstanceGuid, Guid sourceInputId, Guid sourceInputRef, Guid replaceInputId, Guid replaceInputRef, Guid resultOutputId, Guid resultOutputRef)
    {
      m_SourceInput = new InputBase(NodeTree, nodeInstanceGuid, sourceInputId, "source", NodeFactory.VarType.String, SYMBOL_CIRCLE_FILLED);
      m_SourceInput.OutputReference = sourceInputRef;
      Inputs.Add(m_SourceInput);
      m_ReplaceInput = new InputBase(NodeTree, nodeInstanceGuid, replaceInputId, "replace", NodeFactory.VarType.String, SYMBOL_CIRCLE_FILLED);
      // Besides strings, the replace input accepts object, number, bool and vector connections.
      // Turning them into text is left to GetString.
      m_ReplaceInput.CompatibleTypes = new System.Collections.Generic.List<NodeFactory.VarType>() { NodeFactory.VarType.GameObject, NodeFactory.VarType.Float, NodeFactory.VarType.Bool, NodeFactory.VarType.Int, NodeFactory.VarType.Vector2, NodeFactory.VarType.Vector3, NodeFactory.VarType.Vector4 };
      m_ReplaceInput.OutputReference = replaceInputRef;
      Inputs.Add(m_ReplaceInput);
      // Replace is passed as the value source, so the result is rebuilt on every read and always
      // uses the current key.
      m_ResultOutput = new StringOutput(NodeTree, nodeInstanceGuid, resultOutputId, Replace);
      m_ResultOutput.InputReference = resultOutputRef;
      m_ResultOutput.DisplayName = "result";
      Outputs.Add(m_ResultOutput);
    }

    public override string GetExtraData(NodeFile nodeFile)
    {
      return m_Key;
    }

    /// <summary>
    /// Replacement is ordinal and case-sensitive and covers all occurrences. For example, source
    /// "Hello NAME", key "NAME" and replace "world" give "Hello world".
    /// </summary>
    private string Replace()
    {
      // source has text (which may include our special symbol)
      if (!m_SourceInput.HasValidConnection())
      {
        // An unconnected source yields an empty string, not null.
        return "";
      }

      // The empty-key check is required because string.Replace throws ArgumentException on an
      // empty search value.
      if (!m_ReplaceInput.HasValidConnection() || string.IsNullOrEmpty(m_Key))
      {
        return m_SourceInput.GetString();
      }

      return m_SourceInput.GetString().Replace(m_Key, m_ReplaceInput.GetString());
    }

    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
    {
      base.InsertVisual(visualizer, root, position);
      IUIElementFactory factory = NodeTree.ReferenceProvider.ElementFactory;
      // The field allows multiple lines and drag-and-drop text, so a key can span lines.
      m_KeyTextField = factory.CreateTextField(null, "Key", TextFieldStyles.DragDropText | TextFieldStyles.MultiLine, "", "");
      m_KeyTextField.RegisterCallback<ChangeEvent<string>>(OnValueChanged);
      // Filling the field with the current key lets a loaded node show its saved key.
      m_KeyTextField.value = m_Key;
      // Index 1 places the field directly after the node box's first child.
      m_NodeBox.Insert(1, m_KeyTextField);
    }

    protected virtual void OnValueChanged(ChangeEvent<string> e)
    {
      // Each edit updates the key at once. The next read of the result and the next save use the
      // new value.
      m_Key = e.newValue;
    }
  }
}
