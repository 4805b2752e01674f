/*
 * Drives an image collection screen component on a connected scene object from flow signals. The
 * Play, Stop, Next Image and Previous Image inputs act on the ImageCollectionScreenData found on
 * the object given to the Object input, and the Is Playing output reports that component's
 * auto-play flag. The node also keeps one asset id as a string, which is chosen in an editor
 * dropdown, saved as its extra data and reported as its asset reference. Both constructors funnel
 * into MakeIO, which builds the pins in a fixed order that the file-loading constructor reads back
 * by index.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.AssetManagment;
using WorldBuilder.Nodes;
using UnityEngine.UIElements;
using WorldBuilder.UI;

public class ImageSequenceNode : NodeBase
{
    /// <summary>
    /// Flow inputs. MakeIO binds each one's RunAction to Play, Pause, NextImage or PreviousImage.
    /// </summary>
    InputBase m_PlayFlowIn;
    InputBase m_StopFlowIn;
    InputBase m_NextImageFlowIn;
    InputBase m_PreviousImageFlowIn;

    /// <summary>
    /// Scene object whose ImageCollectionScreenData component every action looks up afresh.
    /// </summary>
    InputBase m_GameObjectIn;

    BoolOutput m_IsPlayingOutput;

    /// <summary>
    /// Asset id kept as text. It is parsed with Guid.Parse wherever it is used, so it must hold a
    /// well-formed GUID string.
    /// </summary>
    private string m_AssetGuidString;

    public static string NODE_GUID { get { return "5ba1ce14-9339-4499-bcbd-008464af44c3"; } }
    public static string NODE_CLASS_NAME { get { return "Image Sequence"; } }

    public override System.Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
    public override string NodeClassName { get { return NODE_CLASS_NAME; } }

    public ImageSequenceNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
    {
        VariableMode = VarMode.getter;

        #region Instantiate 
        // A new node gives every pin a fresh id and INVALID_GUID as its connection. It passes
        // Guid.Empty as the asset id, so MakeIO tries to adopt the asset already set on the screen
        // component.
        Guid NODF_ID = nodeInstanceGuid;
        Guid P_ID = Guid.NewGuid();
        Guid P_REF = INVALID_GUID;
        Guid S_ID = Guid.NewGuid();
        Guid S_REF = INVALID_GUID;
        Guid N_ID = Guid.NewGuid();
        Guid N_REF = INVALID_GUID;
        Guid T_ID = Guid.NewGuid();
        Guid T_REF = INVALID_GUID;
        Guid G_ID = Guid.NewGuid();
        Guid G_REF = INVALID_GUID;
        Guid F_ID = Guid.NewGuid();
        Guid F_REF = INVALID_GUID;
        Guid IP_ID = Guid.NewGuid();
        Guid IP_REF = INVALID_GUID;
        Guid i = Guid.Empty;

        MakeIO(NODF_ID, P_ID, P_REF, S_ID, S_REF, N_ID, N_REF, T_ID, T_REF, G_ID, G_REF, F_ID, F_REF, IP_ID, IP_REF, i.ToString());
        #endregion
    }

    public ImageSequenceNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
    {
        VariableMode = VarMode.getter;

        // The saved asset id lives in the file's string list under ExtraDataStringId. When that id
        // is INVALID_GUID, the string form of INVALID_GUID is used instead.
        string guidString = nodeFileEntry.ExtraDataStringId != INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : INVALID_GUID.ToString();

        // Pins are matched by position: inputs 0 to 4 are Play, Stop, Next Image, Previous Image
        // and Object, and outputs 0 and 1 are the flow out and Is Playing. This is the same order
        // in which MakeIO adds them.
        MakeIO(nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid, nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid, nodeFileEntry.Inputs[2].Identity, nodeFileEntry.Inputs[2].ConnectionGuid, nodeFileEntry.Inputs[3].Identity, nodeFileEntry.Inputs[3].ConnectionGuid, nodeFileEntry.Inputs[4].Identity, nodeFileEntry.Inputs[4].ConnectionGuid, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid, nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid, guidString);
    }

    /// <summary>
    /// Creates and registers the pins in save order, then settles the asset id.
    /// </summary>
    void MakeIO(Guid ownerId, Guid playFlowInputId, Guid playFlowInputRef, Guid stopFlowInputId, Guid stopFlowInputRef, Guid nextImageFlowInputId, Guid nextImageFlowInputRef, Guid previousImageFlowInputId, Guid previousImageFlowInputRef, Guid goInputId, Guid goInputRef, Guid flowOutId, Guid flowOutRef, Guid isPlayingOutId, Guid isPlayingOutRef, string assetGuidString)
    {
        m_PlayFlowIn = new InputBase(NodeTree, ownerId, playFlowInputId, "Play", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_PlayFlowIn.OutputReference = playFlowInputRef;
        m_PlayFlowIn.RunAction = Play;

        Inputs.Add(m_PlayFlowIn);

        m_StopFlowIn = new InputBase(NodeTree, ownerId, stopFlowInputId, "Stop", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_StopFlowIn.OutputReference = stopFlowInputRef;
        m_StopFlowIn.RunAction = Pause;

        Inputs.Add(m_StopFlowIn);
        
        m_NextImageFlowIn = new InputBase(NodeTree, ownerId, nextImageFlowInputId, "Next Image", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_NextImageFlowIn.OutputReference = nextImageFlowInputRef;
        m_NextImageFlowIn.RunAction = NextImage;

        Inputs.Add(m_NextImageFlowIn);

        m_PreviousImageFlowIn = new InputBase(NodeTree, ownerId, previousImageFlowInputId, "Previous Image", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_PreviousImageFlowIn.OutputReference = previousImageFlowInputRef;
        m_PreviousImageFlowIn.RunAction = PreviousImage;

        Inputs.Add(m_PreviousImageFlowIn);

        m_GameObjectIn = new InputBase(NodeTree, ownerId, goInputId, "Object", NodeFactory.VarType.GameObject, SYMBOL_CIRCLE_FILLED);
        m_GameObjectIn.OutputReference = goInputRef;

        Inputs.Add(m_GameObjectIn);

        // Unnamed flow output, fired through Run from Play.
        var flowOut = new OutputBase(NodeTree, ownerId, flowOutId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        flowOut.InputReference = flowOutRef;
        Outputs.Add(flowOut);

        // Is Playing is computed on demand by calling IsPlaying.
        m_IsPlayingOutput = new BoolOutput(NodeTree, ownerId, isPlayingOutId, IsPlaying, displayName: "Is Playing");
        m_IsPlayingOutput.InputReference = isPlayingOutRef;
        Outputs.Add(m_IsPlayingOutput);

        // An empty asset id falls back to the AssetGuid already set on the screen component, when
        // one can be found. Otherwise, and for any other id, the given string is kept as is.
        // Guid.Parse throws if the string is not a GUID.
        if(Guid.Parse(assetGuidString) == Guid.Empty)
        {
            var data = GetImageCollectionScreenData();
            if (data != null)
            {
                m_AssetGuidString = data.AssetGuid.ToString();
            }
            else
            {
                m_AssetGuidString = assetGuidString;
            }
        }
        else
        {
            m_AssetGuidString = assetGuidString;
        }


    }

    /// <summary>
    /// Returns the asset id string, so it is written as this node's extra data and read back by the
    /// file constructor.
    /// </summary>
    public override string GetExtraData(NodeFile nodeFile)
    {
        return m_AssetGuidString;
    }

    /// <summary>
    /// Play input handler. Without a screen component or a matching asset, it only continues the
    /// flow. With a loaded asset, it sets the asset and turns auto-play on right away. Otherwise it
    /// subscribes OnAssetLoadedPlay and starts loading, so those two steps happen once loading
    /// completes.
    /// </summary>
    private void Play()
    {
        if (GetImageCollectionScreenData() == null)
        {
            Run();

            return;
        }

        Asset asset = NodeTree.ReferenceProvider.AssetDatabase.Search(Guid.Parse(m_AssetGuidString));

        if (asset == null)
        {
            Run();
            return;
        }
        if (asset.IsLoaded)
        {
            // GetImageCollectionScreenData resolves the object again on each call, so both lines
            // guard against null on their own.
            GetImageCollectionScreenData()?.SetAsset(asset.MetaData.Id);
            GetImageCollectionScreenData()?.SetAutoPlay(true);
        }
        else
        {
            asset.OnAssetLoaded += OnAssetLoadedPlay;
            asset.Load();
        }

        // Run fires in this path even while a load started above is still pending.
        Run();
    }

    /// <summary>
    /// Stop input handler. It turns auto-play off and, unlike Play, does not call Run.
    /// </summary>
    private void Pause()
    {
        GetImageCollectionScreenData()?.SetAutoPlay(false);
    }

    private void NextImage()
    {
        GetImageCollectionScreenData()?.NextImage();
    }
    private void PreviousImage()
    {
        GetImageCollectionScreenData()?.PreviousImage();
    }

    /// <summary>
    /// Backs the Is Playing output and returns false when no screen component is reachable.
    /// </summary>
    private bool IsPlaying()
    {
        ImageCollectionScreenData data = GetImageCollectionScreenData();
        if(data != null)
        {
            return data.AutoPlay;
        }

        return false;
    }

    /// <summary>
    /// Resolves the Object input's id through ObjectManager to a GameObject and returns its
    /// ImageCollectionScreenData. Returns null if either the object or the component is missing.
    /// </summary>
    private ImageCollectionScreenData GetImageCollectionScreenData()
    {
        GameObject go = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectIn.GetGameObjectId())?.gameObject;

        if(go != null)
        {
            return go.GetComponent<ImageCollectionScreenData>();
        }

        return null;
    }

    /// <summary>
    /// The dropdown is added after the base visual exists because it is inserted into m_NodeBox at
    /// index 1.
    /// </summary>
    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
    {
        base.InsertVisual(visualizer, root, position);

        CreateAssetSelectionDropdown(NodeTree.ReferenceProvider.ElementFactory);
    }

    private void CreateAssetSelectionDropdown(WorldBuilder.Plugins.UI.IUIElementFactory elementFactory)
    {
        // The dropdown offers image, image collection and video assets and starts on the stored
        // id. Choosing an asset stores its id and applies it to the screen component, either now
        // or, if the asset is not loaded, from OnAssetLoaded after Load. Choosing nothing stores
        // the string of Guid.Empty.
        IUIAssetSelectionDropdownField selectionDropdown = elementFactory.CreateAssetSelectionDropdownField(null, AssetTypes.Image | AssetTypes.ImageCollection | AssetTypes.Video, "Asset", Guid.Parse(m_AssetGuidString), (Asset asset) =>
        {
            if (asset != null)
            {
                m_AssetGuidString = asset.MetaData.Id.ToString();

                if (asset.IsLoaded)
                {
                    GetImageCollectionScreenData()?.SetAsset(asset.MetaData.Id);
                }
                else
                {
                    asset.OnAssetLoaded += OnAssetLoaded;

                    asset.Load();
                }
            }
            else
            {
                m_AssetGuidString = Guid.Empty.ToString();
            }
        }, true, "None", LabelStyles.Normal);

        m_NodeBox.Insert(1, selectionDropdown.DropdownField);
    }

    /// <summary>
    /// Load callback for a dropdown choice. It applies the asset to the screen, then unsubscribes
    /// itself so later loads of the same asset don't trigger it again.
    /// </summary>
    void OnAssetLoaded(Asset asset)
    {
        GetImageCollectionScreenData()?.SetAsset(asset.MetaData.Id);

        asset.OnAssetLoaded -= OnAssetLoaded;
    }

    /// <summary>
    /// Load callback for Play. It sets the asset and starts auto-play on the component found at
    /// load time, then unsubscribes itself.
    /// </summary>
    void OnAssetLoadedPlay(Asset asset)
    {
        ImageCollectionScreenData data = GetImageCollectionScreenData();

        data?.SetAsset(asset.MetaData.Id);

        data?.SetAutoPlay(true);

        asset.OnAssetLoaded -= OnAssetLoadedPlay;
    }

    /// <summary>
    /// Reports the chosen asset as the single dependency, or null when the id is Guid.Empty or
    /// INVALID_GUID.
    /// </summary>
    public override List<Guid> GetAssetReferences()
    {
        Guid assetGuid = Guid.Parse(m_AssetGuidString);

        if (assetGuid == Guid.Empty || assetGuid == INVALID_GUID)
        {
            return null;
        }

        List<Guid> guids = new List<Guid>();
        guids.Add(assetGuid);

        return guids;
    }

}
