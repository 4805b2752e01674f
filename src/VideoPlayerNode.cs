/*
 * Controls the video on a scene object. The Play, Stop and Set Time flow inputs act on the
 * VideoScreenData component of the object given on the object input, and Is Playing reports that
 * object's VideoPlayer. The source is either an asset guid (m_AssetGuidString) or, when that guid
 * is Guid.Empty, the free-text m_VideoPath. InsertVisual shows a dropdown, where entry 0 is "Video
 * Path" and later entries are video assets, plus a URL text field. OnSelectVideo and
 * OnValueChanged write the user's choice into those two fields, and GetExtraData saves it for the
 * file constructor. Play loads an unloaded asset first and plays it from OnAssetLoadedPlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Video;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

public class VideoPlayerNode : NodeBase
{
    public static string NODE_GUID { get { return "6dc4525b-0661-461c-9246-dc4a99ee8274"; } }
    public static string NODE_CLASS_NAME { get { return "Video Player"; } }
    public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
    public override string NodeClassName { get { return NODE_CLASS_NAME; } }

    /// <summary>
    /// Port order matters: MakeIO reads the Play, Stop and Set Time flows, the time float and the
    /// object from these indexes.
    /// </summary>
    private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Flow, NodeFactory.VarType.Flow, NodeFactory.VarType.Flow, NodeFactory.VarType.Float, NodeFactory.VarType.GameObject };
    private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Flow, NodeFactory.VarType.Bool };
    public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
    public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

    private InputBase m_PlayFlowIn;
    private InputBase m_StopFlowIn;
    private InputBase m_SetTimeFlowIn;
    private InputBase m_TimeFloatIn;
    private InputBase m_GameObjectIn;
    private BoolOutput m_IsPlayingOutput;

    private string m_AssetGuidString;
    private bool m_WasPlayed;
    /// <summary>
    /// Set while Play waits for an asset to load; while set, IsPlaying reports true even if the
    /// player has not started yet.
    /// </summary>
    private bool m_DelayedPlay;
    private string m_VideoPath;

    /// <summary>
    /// A new node starts in path mode with an empty path.
    /// </summary>
    public VideoPlayerNode(NodeTree nodeTree, Guid nodeInstanceGuid) :
        base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
    {
        VariableMode = VarMode.getter;
        m_AssetGuidString = Guid.Empty.ToString();
        m_VideoPath = "";
    }

    /// <summary>
    /// The saved string is a rooted path, a non-guid text such as "clip.mp4" (both become
    /// m_VideoPath, with an empty asset guid), or an asset guid.
    /// </summary>
    public VideoPlayerNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
        base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
    {
        var assetName = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
        if (Path.IsPathRooted(assetName) || !Guid.TryParse(assetName, out _))
        {
            m_VideoPath = assetName;
            assetName = Guid.Empty.ToString();
        }
        else
        {
            m_VideoPath = "";
        }
        VariableMode = VarMode.getter;

        // In path mode, the asset guid is taken from the connected object's VideoScreenData if one
        // resolves; otherwise it stays empty.
        if (Guid.Parse(assetName) == Guid.Empty)
        {
            var data = GetVideoData();
            if (data != null)
            {
                m_AssetGuidString = data.AssetGuid;
            }
            else
            {
                m_AssetGuidString = assetName;
            }
        }
        else
        {
            m_AssetGuidString = assetName;
        }
    }
    
    /// <summary>
    /// Binds the ports that the base created from m_InputTypes and m_OutputTypes by their index;
    /// Outputs[1] is a Bool port, so the cast yields a BoolOutput.
    /// </summary>
    protected override void MakeIO()
    {
        m_PlayFlowIn = Inputs[0];
        m_PlayFlowIn.DisplayName = "Play";
        m_PlayFlowIn.RunAction = () => Play();

        m_StopFlowIn = Inputs[1];
        m_StopFlowIn.DisplayName = "Stop";
        m_StopFlowIn.RunAction = () => Stop();

        m_SetTimeFlowIn = Inputs[2];
        m_SetTimeFlowIn.DisplayName = "Set Time";
        m_SetTimeFlowIn.RunAction = () => ChangeTime();

        m_TimeFloatIn = Inputs[3];
        m_TimeFloatIn.DisplayName = "time";

        m_GameObjectIn = Inputs[4];
        m_GameObjectIn.DisplayName = "object";

        Outputs[0].DisplayName = "Run";

        m_IsPlayingOutput = Outputs[1] as BoolOutput;
        m_IsPlayingOutput.SetGetValueFunc(IsPlaying);
        m_IsPlayingOutput.DisplayName = "Is Playing";
    }

    /// <summary>
    /// The path is saved only in path mode when it is non-empty. An empty path saves the empty guid
    /// string, which loads back as path mode with an empty path.
    /// </summary>
    public override string GetExtraData(NodeFile nodeFile)
    {
        if (m_AssetGuidString == Guid.Empty.ToString() && !string.IsNullOrEmpty(m_VideoPath))
        {
            return m_VideoPath;
        }
        
        return m_AssetGuidString;
    }

    /// <summary>
    /// Returns false when there is no player or it has neither a clip nor a URL. A pending delayed
    /// play counts as playing. Once the player reports playing, the delay flag is cleared.
    /// </summary>
    private bool IsPlaying()
    {
        var player = GetVideoPlayer();

        if (player == null || (player.clip == null && string.IsNullOrEmpty(player.url)))
        {
            return false;
        }

        bool playing = player.isPlaying;
        if (!playing && m_DelayedPlay)
        {
            return true;
        }

        if (playing)
        {
            m_DelayedPlay = false;
        }

        return playing;
    }

    /// <summary>
    /// Each branch calls Run exactly once, so the Run output fires even when nothing could be
    /// played.
    /// </summary>
    private void Play()
    {
        var data = GetVideoData();
        if (data == null)
        {
            // Did not select an object
            Run();
            return;
        }

        m_WasPlayed = true;
        // Before InsertVisual has built the dropdown, the mode comes from the stored guid; after
        // that, dropdown entry 0 means path mode.
        if (m_VideoDropdown == null ? Guid.Parse(m_AssetGuidString) == Guid.Empty : m_VideoDropdown.index == 0)
        {
            data.ChangeVideoUrl(m_VideoPath);
            data.Play();
        }
        else
        {
            var asset = NodeTree.ReferenceProvider.AssetDatabase.Search(Guid.Parse(m_AssetGuidString));
            if (asset == null)
            {
                Debug.Log("Video Asset is null");
                Run();
                return;
            }

            if (asset.IsLoaded)
            {
                data.SetAsset(asset.MetaData.Id);
                data.Play();
            }
            else
            {
                // Set before Load so that IsPlaying reports true during the load.
                m_DelayedPlay = true;

                // The handler is attached before Load is called, so it is in place when loading
                // completes.
                asset.OnAssetLoaded += OnAssetLoadedPlay;
                asset.Load();
            }
        }

        Run();
    }

    /// <summary>
    /// Stop and ChangeTime do not call Run, so the Run output does not fire after them.
    /// </summary>
    private void Stop()
    {
        var data = GetVideoData();
        data?.Stop();
    }

    private void ChangeTime()
    {
        var data = GetVideoData();
        data?.ChangeTime(m_TimeFloatIn.GetFloat());
    }

    /// <summary>
    /// Returns null when the input is unbound, the id resolves to no object, or the object has no
    /// VideoScreenData.
    /// </summary>
    private VideoScreenData GetVideoData()
    {
        if (m_GameObjectIn == null)
        {
            return null;
        }

        var objectId = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectIn.GetGameObjectId());
        var go = objectId?.gameObject;

        if (go != null)
        {
            return go.GetComponent<VideoScreenData>();
        }
        return null;
    }

    private VideoPlayer GetVideoPlayer()
    {
        var objectId = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectIn.GetGameObjectId());

        var go = objectId?.gameObject;
        return go != null ? go.GetComponent<VideoPlayer>() : null;
    }

    private DropdownField m_VideoDropdown;
    private TextField m_VideoText;

    /// <summary>
    /// The dropdown index is j + 1 because entry 0 is "Video Path". For example, a guid matching
    /// m_Assets[2] selects index 3, while path mode or an unmatched guid stays at 0.
    /// </summary>
    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
    {
        m_NodeTreeVisualizer = visualizer;

        // Display a list of Video Clips
        List<string> options = FindVideos();
        int index = 0;
        if (m_VideoPath == "")
        {
            for (int j = 0; j < m_Assets.Count; ++j)
            {
                if (m_Assets[j].MetaData.Id.ToString() == m_AssetGuidString)
                {
                    index = j + 1;
                    break;
                }
            }
        }

        var factory = NodeTree.ReferenceProvider.ElementFactory;
        m_VideoDropdown = factory.CreateDropdownField(null, "Video", options, index, DropdownStyles.CustomCallback | DropdownStyles.InBox, LabelStyles.VisuallyHidden);
        // The string that OnSelectVideo returns is ignored here; only its changes to the fields
        // matter.
        m_VideoDropdown.RegisterValueChangedCallback(evt => OnSelectVideo(evt.newValue));

        m_VideoText = factory.CreateTextField(null, "Url", TextFieldStyles.CustomCallback | TextFieldStyles.Multiline, "");
        m_VideoText.RegisterCallback<ChangeEvent<string>>(OnValueChanged, TrickleDown.NoTrickleDown);

        if (index == 0)
        {
            m_VideoText.value = m_VideoPath;
            m_VideoText.style.display = DisplayStyle.Flex;
        }
        else
        {
            m_VideoDropdown.index = index;
            m_VideoText.style.display = DisplayStyle.None;
        }

        // The dropdown and text field are added to m_NodeBox after the base visual is inserted.
        base.InsertVisual(visualizer, root, position);

        m_NodeBox.Add(m_VideoDropdown);
        m_NodeBox.Add(m_VideoText);
    }

    /// <summary>
    /// FindVideos is re-run so that m_Assets lines up with the options just searched. An index of 0
    /// ("Video Path") or -1 (name not found) switches to path mode and shows the URL field.
    /// </summary>
    private string OnSelectVideo(string inString)
    {
        if (m_VideoText == null || inString == null)
        {
            return "";
        }
        var id = FindVideos().IndexOf(inString);
        if (id <= 0)
        {
            m_AssetGuidString = Guid.Empty.ToString();
            m_VideoText.value = m_VideoPath;
            m_VideoText.style.display = DisplayStyle.Flex;
        }
        else
        {
            m_AssetGuidString = m_Assets[id - 1].MetaData.Id.ToString();
            m_VideoText.style.display = DisplayStyle.None;
        }

        m_NodeTreeVisualizer.ForceRedraw();

        return inString;
    }

    private List<Asset> m_Assets;
    /// <summary>
    /// Overwrites m_Assets on each call; option i + 1 is always the name of m_Assets[i].
    /// </summary>
    private List<string> FindVideos()
    {
        var options = new List<string>();
        options.Add("Video Path");

        m_Assets = AssetDatabase.Instance.Search(new List<AssetTypes>() { AssetTypes.Video });
        foreach (var asset in m_Assets)
        {
            options.Add(asset.MetaData.Name);
        }
        return options;
    }

    /// <summary>
    /// Keeps m_VideoPath in step with the text field; m_AssetGuidString is not changed.
    /// </summary>
    protected virtual void OnValueChanged(ChangeEvent<string> evt)
    {
        m_VideoPath = evt.newValue;
    }

    private void OnAssetLoaded(Asset asset)
    {
        var go = GetVideoData();
        go?.SetAsset(asset.MetaData.Id);

        asset.OnAssetLoaded -= OnAssetLoaded;
    }

    /// <summary>
    /// Unsubscribes after playing, so a later load of the same asset does not start it again.
    /// m_DelayedPlay is cleared by IsPlaying, not here.
    /// </summary>
    private void OnAssetLoadedPlay(Asset asset)
    {
        var go = GetVideoData();
        go?.SetAsset(asset.MetaData.Id);

        var player = GetVideoPlayer();
        player.isLooping = false;

        go?.Play();

        asset.OnAssetLoaded -= OnAssetLoadedPlay;
    }

    /// <summary>
    /// Returns null when there is no asset (an empty string, Guid.Empty or INVALID_GUID); otherwise
    /// it returns a one-element list with the asset guid.
    /// </summary>
    public override List<Guid> GetAssetReferences()
    {
        if (string.IsNullOrEmpty(m_AssetGuidString))
        {
            return null;
        }

        var assetId = Guid.Parse(m_AssetGuidString);

        if (assetId == Guid.Empty || assetId == NodeTree.INVALID_GUID)
        {
            return null;
        }

        var refs = new List<Guid>();
        refs.Add(assetId);
        return refs;
    }
}
