/*
 * Flow node that, when triggered, sets the color of every material on a scene object's renderer
 * and then lets flow continue. It has three inputs in a fixed order (flow, scene object, color)
 * and one flow output. Both constructors call MakeInputs and then MakeOutputs, so the saved
 * entry's index positions line up with the pins. RunAction reads the color and resolves the object
 * through ObjectManager. SetMaterialColor applies the color through either a VisualObjectData
 * renderer or a plain Renderer. Run then continues the flow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
  public class MaterialPropertiesNode : NodeBase, INodeBase
  {
    /// <summary>
    /// Holds the last scene object id that was resolved. RunAction overwrites it whenever the scene
    /// object input is connected.
    /// </summary>
    private Guid m_GameObjectId;
    private OutputBase m_FlowOutput;
    private InputBase m_FlowInput;
    private InputBase m_GameObjectInput;
    private InputBase m_ColorInput;

    public static string NODE_GUID => "1d7d1a9c-804f-4335-95e6-f44c21f0f5aa";

    public static string NODE_CLASS_NAME => "Set Material Properties";

    public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

    public override string NodeClassName => NODE_CLASS_NAME;

    public MaterialPropertiesNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
    {
      VariableMode = VarMode.getter;
      MakeInputs(
        nodeInstanceGuid,
        Guid.NewGuid(),
        NodeTree.INVALID_GUID,
        Guid.NewGuid(),
        NodeTree.INVALID_GUID,
        Guid.NewGuid(),
        NodeTree.INVALID_GUID
        );
      MakeOutputs(
        nodeInstanceGuid, 
        Guid.NewGuid(), 
        NodeTree.INVALID_GUID
        );
    }

    public MaterialPropertiesNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base (nodeTree, nodeFileEntry.Identity)
    {
      VariableMode = VarMode.getter;
      // This check runs before MakeOutputs below, so it only sees outputs that already exist at
      // this point. With none, the id starts as INVALID_GUID.
      if (Outputs != null && Outputs.Count > 0)
      {
        m_GameObjectId = nodeFile.GameObjectReferenceList[Outputs[0].OutputGuid];
      }
      else
      {
        m_GameObjectId = NodeTree.INVALID_GUID;
      }
      // Indexes 0, 1 and 2 must match the order in which MakeInputs adds the pins: flow, scene
      // object, color. A saved entry with fewer than three inputs throws here.
      MakeInputs(
        nodeFileEntry.Identity,
        nodeFileEntry.Inputs[0].Identity,
        nodeFileEntry.Inputs[0].ConnectionGuid,
        nodeFileEntry.Inputs[1].Identity,
        nodeFileEntry.Inputs[1].ConnectionGuid,
        nodeFileEntry.Inputs[2].Identity,
        nodeFileEntry.Inputs[2].ConnectionGuid
        );
      MakeOutputs(
        nodeFileEntry.Identity,
        nodeFileEntry.Outputs[0].Identity,
        nodeFileEntry.Outputs[0].ConnectionGuid
        );
    }

    private void MakeInputs(Guid ownerId, Guid flowInput, Guid flowInputRef, Guid gameObjectInputId, Guid gameObjectInputRef, Guid colorInput, Guid ColorInputRef)
    {
      m_FlowInput = new InputBase(NodeTree, ownerId, flowInput, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
      m_FlowInput.OutputReference = flowInputRef;
      // Triggering the flow input calls RunAction, which is the node's only entry point for work.
      m_FlowInput.RunAction = RunAction;
      Inputs.Add(m_FlowInput);
      m_GameObjectInput = new InputBase(NodeTree, ownerId, gameObjectInputId, "scene object", NodeFactory.VarType.GameObject, SYMBOL_CIRCLE_FILLED);
      m_GameObjectInput.OutputReference = gameObjectInputRef;
      Inputs.Add(m_GameObjectInput);
      m_ColorInput = new InputBase(NodeTree, ownerId, colorInput, "color", NodeFactory.VarType.Color, SYMBOL_CIRCLE_FILLED);
      // The color input also accepts Vector3 and Vector4 connections. Converting them is left to
      // GetColor.
      m_ColorInput.CompatibleTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Vector3, NodeFactory.VarType.Vector4 };
      m_ColorInput.OutputReference = ColorInputRef;
      Inputs.Add(m_ColorInput);
    }

    private void MakeOutputs(Guid owner, Guid flowOutId, Guid flowOutRef)
    {
      m_FlowOutput = new OutputBase(NodeTree, owner, flowOutId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
      m_FlowOutput.InputReference = flowOutRef;
      Outputs.Add(m_FlowOutput);
    }

    /// <summary>
    /// Gets the actions and starts logic for updating the objects material.
    /// </summary>
    public void RunAction()
    {
      // White is used when nothing is connected to the color input.
      Color color = Color.white;
      if (m_ColorInput.HasValidConnection())
      {
        color = m_ColorInput.GetColor();
      }

      // Without a connected scene object, no material changes, but flow still continues through
      // Run below.
      if (m_GameObjectInput.HasValidConnection())
      {
        m_GameObjectId = m_GameObjectInput.GetGameObjectId();
        GameObject target = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectId).gameObject;
        // Unity's overloaded null check also treats a destroyed object as null, so destroyed
        // targets are skipped.
        if (target != null)
        {
          SetMaterialColor(target, color);
        }
      }
      // Runs whether or not a material was changed, so downstream flow always continues.
      Run();
    }

    private void SetMaterialColor(GameObject go, Color color)
    {
      // The VisualObjectData renderer takes precedence. The object's own Renderer is used only
      // when that component is absent. Reading Renderer.materials gives this renderer its own
      // material instances, so other objects that share the asset keep their color.
      VisualObjectData visual = go.GetComponent<VisualObjectData>();
      if (visual != null)
      {
        foreach (Material mat in visual.Renderer.materials)
        {
          mat.color = color;
        }
      }
      else if (go.GetComponent<Renderer>() != null)
      {
        foreach (Material mat in go.GetComponent<Renderer>().materials)
        {
          mat.color = color;
        }
      }
    }
  }
}
