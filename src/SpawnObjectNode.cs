/*
 * Flow node that offers a dropdown of model assets and keeps the chosen asset id as a string,
 * which is saved in its extra data and reported as an asset reference. When its Spawn input fires,
 * it looks the asset up and gathers the optional position, rotation and parent inputs before
 * continuing the flow. NodeBase creates the pins from the static type lists, and the MakeIO
 * override only binds and names them by index, so the lists and those indexes must stay in step.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Core.Components;
using WorldBuilder.AssetManagment;
using WorldBuilder.Nodes.IO;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes;
using Newtonsoft.Json.Linq;
using UnityEngine.UIElements;

public class SpawnObjectNode : NodeBase
{
    /// <summary>
    /// Input pin types by index: 0 is flow, 1 is position, 2 is rotation and 3 is the parent
    /// object.
    /// </summary>
    static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
    {
        NodeFactory.VarType.Flow,
        NodeFactory.VarType.Vector3,
        NodeFactory.VarType.Vector3,
        NodeFactory.VarType.GameObject
    };

    static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
    {
        NodeFactory.VarType.Flow
    };

    InputBase m_FlowIn;
    InputBase m_PositionInput;
    InputBase m_RotationInput;
    InputBase m_ParentInput;

    /// <summary>
    /// Model assets in dropdown order. A dropdown index is used as an index into this list.
    /// </summary>
    List<Asset> m_Assets;

    /// <summary>
    /// Chosen model id as text. Null or empty means no model has been chosen.
    /// </summary>
    string m_AssetGuidString;

    NodeTree m_NodeTree;

    DropdownField m_ModelsDropdown;

    //Inspector
    public static string NODE_GUID { get { return "cb9ea505-beb1-45cb-bd1c-d40a0952898d"; } }
    public static string NODE_CLASS_NAME { get { return "Spawn Object"; } }

    public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
    public override string NodeClassName { get { return NODE_CLASS_NAME; } }

    public static bool IsSearchable { get { return false; } }

    public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
    public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

    public SpawnObjectNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
    {
    }

    /// <summary>
    /// Pins are loaded from the file entry through the base constructor. The asset id is restored
    /// only when extra data was saved; otherwise it stays null.
    /// </summary>
    public SpawnObjectNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
    {
        if (nodeFileEntry.ExtraDataStringId != INVALID_GUID)
        {
            m_AssetGuidString = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
        }
    }

    /// <summary>
    /// Binds the base-created pins by index: input 0 runs SpawnObject, the other inputs are
    /// labeled, and output 0 is named Run.
    /// </summary>
    protected override void MakeIO()
    {
        m_FlowIn = Inputs[0];
        m_FlowIn.DisplayName = "Spawn";
        m_FlowIn.RunAction = () => { SpawnObject(); };

        m_PositionInput = Inputs[1];
        m_PositionInput.DisplayName = "position";

        m_RotationInput = Inputs[2];
        m_RotationInput.DisplayName = "rotation";

        m_ParentInput = Inputs[3];
        m_ParentInput.DisplayName = "parent";

        Outputs[0].DisplayName = "Run";
    }

    public override string GetExtraData(NodeFile nodeFile)
    {
        return m_AssetGuidString;
    }

    /// <summary>
    /// Rebuilds the model list and selects the entry whose id matches the stored one, using index 0
    /// if none matches. It builds the dropdown before calling the base visual, then appends it to
    /// m_NodeBox.
    /// </summary>
    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
    {
        m_NodeTreeVisualizer = visualizer;

        m_Assets = m_Assets = AssetDatabase.Instance.Search(new List<AssetTypes> { AssetTypes.Model });

        List<string> modelNames = FindObjects();

        int selectedObjectIndex = 0;

        for(int i = 0; i < m_Assets.Count; i++)
        {
            if(m_AssetGuidString == m_Assets[i].MetaData.Id.ToString())
            { 
                selectedObjectIndex = i;

                break;
            }
        }

        // With no stored id, the first model becomes the choice, so the saved id agrees with the
        // dropdown's default index 0.
        if (string.IsNullOrEmpty(m_AssetGuidString) && m_Assets.Count > 0)
        {
            m_AssetGuidString = m_Assets[0].MetaData.Id.ToString();
        }

        var elementFactory = NodeTree.ReferenceProvider.ElementFactory;

        m_ModelsDropdown = elementFactory.CreateDropdownField(null, "Model", modelNames, selectedObjectIndex);

        m_ModelsDropdown.RegisterValueChangedCallback(evt => OnSelectObject(evt.newValue));

        m_ModelsDropdown.index = selectedObjectIndex;

        base.InsertVisual(visualizer, root, position);

        m_NodeBox.Add(m_ModelsDropdown);

    }

    /// <summary>
    /// Maps the chosen name back to an asset through the first list entry with that name, so
    /// duplicate names resolve to the earliest model. It then forces a redraw.
    /// </summary>
    private string OnSelectObject(string inString)
    {
        int index = FindObjects().IndexOf(inString);
        m_AssetGuidString = m_Assets[index].MetaData.Id.ToString();

        m_NodeTreeVisualizer.ForceRedraw();

        return inString;
    }

    /// <summary>
    /// Builds the names in m_Assets order, first searching the database again when the list is null
    /// or empty.
    /// </summary>
    private List<string> FindObjects()
    {
        List<string> modelnames = new List<string>();

        if (m_Assets == null || m_Assets.Count == 0)
        {
            m_Assets = AssetDatabase.Instance.Search(new List<AssetTypes> { AssetTypes.Model });
        }

        for (int i = 0; i < m_Assets.Count; i++)
        {
            var model = m_Assets[i];
            modelnames.Add(model.MetaData.Name);
        }

        return modelnames;
    }

    /// <summary>
    /// Returns the chosen id as the only reference. Returns null when nothing is chosen or the id
    /// is Guid.Empty or INVALID_GUID.
    /// </summary>
    public override List<Guid> GetAssetReferences()
    {
        if(string.IsNullOrEmpty(m_AssetGuidString))
        {
            return null;
        }

        Guid assetGuid = Guid.Parse(m_AssetGuidString);

        if(assetGuid == Guid.Empty || assetGuid == INVALID_GUID)
        {
            return null;
        }

        List<Guid> guids = new List<Guid>();
        guids.Add(assetGuid);

        return guids;
    }

    /// <summary>
    /// Each missing prerequisite logs a warning and returns without calling Run, so the flow stops
    /// there.
    /// </summary>
    private void SpawnObject()
    {
        if (AssetDatabase.Instance == null)
        {
            Debug.LogWarning("AssetDatabase is null. Can't spawn object");
            return;
        }

        if (!Guid.TryParse(m_AssetGuidString, out Guid assetGuid))
        {
            Debug.LogWarning("No model selected. Can't spawn object");
            return;
        }

        var asset = AssetDatabase.Instance.Search(assetGuid);

        if (asset == null)
        {
            Debug.LogWarning("Selected model not found. Can't spawn object");
            return;
        }

        // Unconnected inputs leave the parent null and both position and rotation at zero.
        GameObject parent = null;

        Vector3 position = Vector3.zero;
        Vector3 rotation = Vector3.zero;

        if (m_ParentInput.HasValidConnection())
        {
            parent = ObjectManager.Instance.GetObjectIdentifierData(m_ParentInput.GetGameObjectId())?.gameObject;
        }

        if (m_PositionInput.HasValidConnection())
        {
            position = m_PositionInput.GetVector3();
        }

        if (m_RotationInput.HasValidConnection())
        {
            rotation = m_RotationInput.GetVector3();
        }

        // The log line shows the model name and the parent's name, or "null" when there is no
        // parent, before the flow continues.
        Debug.Log("Spawn Object: " + asset.MetaData.Name + " | Parent: " + (parent == null ? "null" : parent?.name));

        Run();
    }
}
