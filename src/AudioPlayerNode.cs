/*
 * Drives an audio player from a node graph: flow inputs for Play, Stop and Set Position, a float
 * Position, and an Object input naming the scene object whose AudioData and AudioSource components
 * are used. Both constructors go through MakeIO, which builds the ports in a fixed order and
 * settles the chosen audio asset GUID. That GUID is kept as a string and written out as the node's
 * extra data. Play finds the asset in the asset database and either plays it at once or loads it
 * and plays from a one-shot load callback, and m_DelayedPlay covers that gap for the Is Playing
 * output.
 */
using System;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using WorldBuilder.UI;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins.UI;
using System.Collections.Generic;

public partial class AudioPlayerNode : NodeBase, INodeBase
{
    /// <summary>
    /// Fixed class identity; NodeClassGuid parses this string on every read.
    /// </summary>
    public static string NODE_GUID => "44393e6e-9b5e-4919-9537-74de5d79e5a9";
    public static string NODE_CLASS_NAME => "Audio Player";
    public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
    public override string NodeClassName => NODE_CLASS_NAME;

    /// <summary>
    /// Port fields are created in MakeIO; the Object input is read on every GetAudioData and
    /// GetAudioSource call, so the target object is looked up afresh each time rather than cached.
    /// </summary>
    private InputBase m_PlayFlowIn;
    private InputBase m_StopFlowIn;
    private InputBase m_SetPositionFlowIn;
    private InputBase m_PositionFloatIn;
    private InputBase m_GameObjectIn;
    private BoolOutput m_IsPlayingOutput;
    /// <summary>
    /// Asset GUID as a string; Guid.Parse is applied to it in Play, the dropdown and
    /// GetAssetReferences, and Guid.Empty's string marks that no asset is chosen.
    /// </summary>
    private string m_AssetGuidString;
    private bool m_WasPlayed;
    /// <summary>
    /// Set when Play starts a load, so IsPlaying reports true before the AudioSource has begun;
    /// IsPlaying clears it once the source reports playing or loading.
    /// </summary>
    private bool m_DelayedPlay;

    public AudioPlayerNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
    {
        VariableMode = VarMode.getter;
        // A new node gets fresh port GUIDs, INVALID_GUID for every connection and Guid.Empty for
        // the asset, so MakeIO tries to take the asset from the AudioData on the connected object.
        MakeIO(
           nodeInstanceGuid,
           Guid.NewGuid(),
           NodeTree.INVALID_GUID,
           Guid.NewGuid(),
           NodeTree.INVALID_GUID,
           Guid.NewGuid(),
           NodeTree.INVALID_GUID,
           Guid.NewGuid(),
           NodeTree.INVALID_GUID,
           Guid.NewGuid(),
           NodeTree.INVALID_GUID,
           Guid.NewGuid(),
           NodeTree.INVALID_GUID,
           Guid.NewGuid(),
           NodeTree.INVALID_GUID,
           Guid.Empty.ToString()
           );
    }

    public AudioPlayerNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
    {
        // Without a stored extra-data string the asset falls back to INVALID_GUID's text, which
        // still parses in MakeIO.
        var d = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : NodeTree.INVALID_GUID.ToString();

        VariableMode = VarMode.getter;
        // Saved inputs 0 to 4 and outputs 0 and 1 must stay in the order MakeIO adds ports: Play,
        // Stop, Set Position, Position, Object, then Start and Is Playing.
        MakeIO(
           nodeFileEntry.Identity,
           nodeFileEntry.Inputs[0].Identity,
           nodeFileEntry.Inputs[0].ConnectionGuid,
           nodeFileEntry.Inputs[1].Identity,
           nodeFileEntry.Inputs[1].ConnectionGuid,
           nodeFileEntry.Inputs[2].Identity,
           nodeFileEntry.Inputs[2].ConnectionGuid,
           nodeFileEntry.Inputs[3].Identity,
           nodeFileEntry.Inputs[3].ConnectionGuid,
           nodeFileEntry.Inputs[4].Identity,
           nodeFileEntry.Inputs[4].ConnectionGuid,
           nodeFileEntry.Outputs[0].Identity,
           nodeFileEntry.Outputs[0].ConnectionGuid,
           nodeFileEntry.Outputs[1].Identity,
           nodeFileEntry.Outputs[1].ConnectionGuid,
           d
           );
    }

    private void MakeIO(
        Guid ownerId,
        Guid flowPlayInputId,
        Guid flowPlayInpufRef,
        Guid flowStopInputId,
        Guid flowStopInpufRef,
        Guid flowPosInputId,
        Guid flowPosInpufRef,
        Guid posInputId,
        Guid posInpufRef,
        Guid goInputId,
        Guid goInputRef,
        Guid flowOutId,
        Guid flowOutRef,
        Guid isPlayingOutId,
        Guid isPlayingOutRef,
        string assetGuidString)
    {
        // Each flow input's RunAction is the method invoked when flow arrives on it; the data
        // inputs Position and Object get none and are only read.
        m_PlayFlowIn = new InputBase(NodeTree, ownerId, flowPlayInputId, "Play", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_PlayFlowIn.OutputReference = flowPlayInpufRef;
        m_PlayFlowIn.RunAction = Play;
        Inputs.Add(m_PlayFlowIn);

        m_StopFlowIn = new InputBase(NodeTree, ownerId, flowStopInputId, "Stop", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_StopFlowIn.OutputReference = flowStopInpufRef;
        m_StopFlowIn.RunAction = Stop;
        Inputs.Add(m_StopFlowIn);

        m_SetPositionFlowIn = new InputBase(NodeTree, ownerId, flowPosInputId, "Set Position", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_SetPositionFlowIn.OutputReference = flowPosInpufRef;
        m_SetPositionFlowIn.RunAction = SetPosition;
        Inputs.Add(m_SetPositionFlowIn);

        m_PositionFloatIn = new InputBase(NodeTree, ownerId, posInputId, "Position", NodeFactory.VarType.Float, SYMBOL_CIRCLE_FILLED);
        m_PositionFloatIn.OutputReference = posInpufRef;
        Inputs.Add(m_PositionFloatIn);

        m_GameObjectIn = new InputBase(NodeTree, ownerId, goInputId, "Object", NodeFactory.VarType.GameObject, SYMBOL_CIRCLE_FILLED);
        m_GameObjectIn.OutputReference = goInputRef;
        Inputs.Add(m_GameObjectIn);

        // The Start flow output is not kept in a field; it is reached only through Outputs.
        var flowOutput = new OutputBase(NodeTree, ownerId, flowOutId, "Start", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        flowOutput.InputReference = flowOutRef;
        Outputs.Add(flowOutput);

        // Is Playing is given IsPlaying as the method that yields its value.
        m_IsPlayingOutput = new BoolOutput(NodeTree, ownerId, isPlayingOutId, IsPlaying, false, "Is Playing");
        m_IsPlayingOutput.InputReference = isPlayingOutRef;
        Outputs.Add(m_IsPlayingOutput);

        // An Empty asset GUID is replaced by the asset already set on the connected object's
        // AudioData, if that component is found; otherwise the Empty string is kept.
        if (Guid.Parse(assetGuidString) == Guid.Empty)
        {
            var audioData = GetAudioData();
            if (audioData != null)
            {
                m_AssetGuidString = audioData.AssetGuid;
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
    /// Round-trips with the load constructor, which reads this string back from the file's string
    /// list.
    /// </summary>
    public override string GetExtraData(NodeFile nodeFile)
    {
        return m_AssetGuidString;
    }

    /// <summary>
    /// True while the clip plays or is still loading, and also while a delayed play is pending and
    /// the source is idle. Example: Play on an unloaded asset sets m_DelayedPlay, so reads return
    /// true until the source starts; the flag is then cleared, and the first read after the clip
    /// ends returns false. A missing object, AudioSource or clip gives false whatever the flag
    /// says.
    /// </summary>
    private bool IsPlaying()
    {
        var audioSource = GetAudioSource();
        if (audioSource == null || audioSource.clip == null)
        {
            return false;
        }

        var actualIsPlaying = audioSource.isPlaying || (audioSource.clip.loadState == AudioDataLoadState.Loading);

        if (!actualIsPlaying && m_DelayedPlay)
        {
            return true;
        }

        if (actualIsPlaying)
        {
            m_DelayedPlay = false;
        }

        return actualIsPlaying;
    }

    /// <summary>
    /// Every path ends in Run, so the flow continues immediately without waiting for an asset load.
    /// </summary>
    private void Play()
    {
        if (GetAudioData() == null)
        {
            Run();
            return;
        }

        m_WasPlayed = true;
        var asset = NodeTree.ReferenceProvider.AssetDatabase.Search(Guid.Parse(m_AssetGuidString));
        if (asset == null)
        {
            Run();
            return;
        }

        // A loaded asset is assigned to AudioData and played directly on the AudioSource with
        // looping off; otherwise playback is deferred to OnAssetLoadedPlay after Load.
        if (asset.IsLoaded)
        {
            GetAudioData()?.SetAsset(asset.MetaData.Id);
            var audioSource = GetAudioSource();
            audioSource.loop = false;
            audioSource.Play();
        }
        else
        {
            m_DelayedPlay = true;
            // Subscribing before Load covers a load that raises the event during the call.
            asset.OnAssetLoaded += OnAssetLoadedPlay;
            asset.Load();
        }

        Run();
    }

    private void Stop()
    {
        GetAudioData()?.Stop();
    }

    private AudioData GetAudioData()
    {
        // Unity's bool conversion is false for a missing or destroyed GameObject, so either case
        // yields null.
        var go = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectIn.GetGameObjectId())?.gameObject;
        if (go)
        {
            return go.GetComponent<AudioData>();
        }

        return null;
    }

    private AudioSource GetAudioSource()
    {
        var go = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectIn.GetGameObjectId())?.gameObject;
        if (go == null)
        {
            return null;
        }
        return go.GetComponent<AudioSource>();
    }

    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
    {
        base.InsertVisual(visualizer, root, position);

        CreateAssetSelectionDropdown(NodeTree.ReferenceProvider.ElementFactory);
    }

    private void CreateAssetSelectionDropdown(IUIElementFactory elementFactory)
    {
        // Selecting an asset stores its GUID and pushes it to the connected AudioData, loading it
        // first when needed; choosing None stores Guid.Empty's string.
        var assetSelectionDropdownField = elementFactory.CreateAssetSelectionDropdownField(null, AssetTypes.AudioSource, "Audio Asset", System.Guid.Parse(m_AssetGuidString), (asset) =>
        {
            if (asset != null)
            {
                m_AssetGuidString = asset.MetaData.Id.ToString();
                if (asset.IsLoaded)
                {
                    GetAudioData()?.SetAsset(asset.MetaData.Id);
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
        }, true, "None", LabelStyles.SubHeader);

        // Index 1 places the dropdown just after the node box's first child rather than at the
        // end.
        m_NodeBox.Insert(1, assetSelectionDropdownField.DropdownField);
    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself, so a later load of the same asset does not reapply
    /// it here.
    /// </summary>
    private void OnAssetLoaded(Asset asset)
    {
        GetAudioData()?.SetAsset(asset.MetaData.Id);
        asset.OnAssetLoaded -= OnAssetLoaded;
    }

    /// <summary>
    /// Unlike the immediate path in Play, this plays through AudioData.Play rather than
    /// AudioSource.Play, and it also detaches itself after one use.
    /// </summary>
    private void OnAssetLoadedPlay(Asset asset)
    {
        var audioData = GetAudioData();
        audioData?.SetAsset(asset.MetaData.Id);

        var audioSource = GetAudioSource();
        audioSource.loop = false;
        audioData?.Play();

        asset.OnAssetLoaded -= OnAssetLoadedPlay;
    }

    /// <summary>
    /// Returns null, not an empty list, when no asset is chosen (Empty or INVALID_GUID).
    /// </summary>
    public override List<Guid> GetAssetReferences()
    {
        var assetGuid = Guid.Parse(m_AssetGuidString);
        if (assetGuid == Guid.Empty || assetGuid == NodeTree.INVALID_GUID)
        {
            return null;
        }
        return new List<Guid> { assetGuid };
    }
}
