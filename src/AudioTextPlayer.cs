/*
 * Defines a node that, when its flow input fires, plays an audio asset on a chosen scene object,
 * writes configured text into a chosen text object, and then calls Run. Its settings are kept in
 * one small data object: the audio asset id, the audio object id, the text object id and the text.
 * That object is saved as JSON through GetExtraData and read back by the file-loading constructor.
 * The editor visual adds dropdowns and a text field that write straight into it. A bool output
 * reports playback, and it also counts an asset that is still loading as playing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

public class AudioTextPlayerNode : NodeBase, INodeBase
{
    /// <summary>
    /// Ids are stored as strings, and an empty string means unset; any non-empty id must be valid
    /// GUID text because later code calls Guid.Parse on it.
    /// </summary>
    [Serializable]
    private class AudioTextData
    {
        [JsonProperty("AudioAssetId")] public string AudioAssetId;
        [JsonProperty("AudioSourceId")] public string AudioSourceId;
        [JsonProperty("TextDisplayId")] public string TextDisplayId;
        [JsonProperty("Text")] public string Text;

        public AudioTextData() { }
    }

    public static string NODE_GUID => "743bd275-6dcb-471e-9540-b132c2c6c6e3";
    public static string NODE_CLASS_NAME => "Audio Text Player";
    public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
    public override string NodeClassName => NODE_CLASS_NAME;

    /// <summary>
    /// These static port lists are shared by every instance and passed to both base constructors;
    /// MakeIO depends on their order, with the Flow input at index 0 and the Bool output at index
    /// 1.
    /// </summary>
    private static List<NodeFactory.VarType> m_InputTypes;
    public static List<NodeFactory.VarType> InputTypes => m_InputTypes;

    private static List<NodeFactory.VarType> m_OutputTypes;
    public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

    private AudioTextData m_Data;

    private BoolOutput m_BoolOutput;
    /// <summary>
    /// m_WasPlayed, together with the source's isPlaying, stops a new trigger from restarting audio
    /// that is still playing; m_DelayedPlay stays true from the start of an asset load until
    /// IsPlaying sees real playback.
    /// </summary>
    private bool m_WasPlayed;
    private bool m_DelayedPlay;

    static AudioTextPlayerNode()
    {
        m_InputTypes = new List<NodeFactory.VarType>()
        {
            NodeFactory.VarType.Flow,
        };

        m_OutputTypes = new List<NodeFactory.VarType>()
        {
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.Bool,
        };
    }

    public AudioTextPlayerNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes)
    {
        m_Data = new AudioTextData();
    }

    public AudioTextPlayerNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes)
    {
        // ExtraDataStringId indexes the file's string list; INVALID_GUID or an empty entry gives
        // default data.
        var d = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : null;
        if (string.IsNullOrEmpty(d))
        {
            m_Data = new AudioTextData();
        }
        else
        {
            m_Data = JsonConvert.DeserializeObject<AudioTextData>(d);
        }
    }

    protected override void MakeIO()
    {
        var runInput = Inputs[0];
        runInput.DisplayName = "Play";
        runInput.RunAction = Play;

        // Relies on the Bool output at index 1 being created as a BoolOutput.
        m_BoolOutput = Outputs[1] as BoolOutput;
        m_BoolOutput.DisplayName = "is playing";
        m_BoolOutput.SetGetValueFunc(IsPlaying);
    }

    /// <summary>
    /// Audio and text are handled first, and Run is called whether or not audio actually started.
    /// </summary>
    private void Play()
    {
        PlayAudio();
        SetText();
        Run();
    }

    private void PlayAudio()
    {
        // Returns early when the target object has no AudioData, when an earlier trigger's clip is
        // still playing, or when no asset is chosen.
        if (GetAudioData() == null || (m_WasPlayed && GetAudioSource().isPlaying) || string.IsNullOrEmpty(m_Data.AudioAssetId))
        {
            return;
        }

        // Set before the asset lookup, so the flag is also set when the asset is not found.
        m_WasPlayed = true;
        var asset = NodeTree.ReferenceProvider.AssetDatabase.Search(Guid.Parse(m_Data.AudioAssetId));
        if (asset == null)
        {
            return;
        }

        // A loaded asset is assigned and played at once; otherwise a one-shot handler is
        // subscribed before Load is called, and it plays the clip when loading finishes.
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
            asset.OnAssetLoaded += OnAssetLoadedPlay;
            asset.Load();
        }
    }

    private AudioData GetAudioData()
    {
        // Unity's bool conversion of a GameObject is also false for destroyed objects.
        var go = ObjectManager.Instance.GetObjectIdentifierData(m_Data.AudioSourceId)?.gameObject;
        if (go)
        {
            return go.GetComponent<AudioData>();
        }

        return null;
    }

    private AudioSource GetAudioSource()
    {
        var go = ObjectManager.Instance.GetObjectIdentifierData(m_Data.AudioSourceId)?.gameObject;
        if (go == null)
        {
            return null;
        }
        return go.GetComponent<AudioSource>();
    }

    /// <summary>
    /// Plays through AudioData.Play instead of the AudioSource directly, then unsubscribes so that
    /// later loads of the same asset do not replay it.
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
    /// Editor-side counterpart that only assigns the loaded clip without playing it.
    /// </summary>
    private void OnAssetLoaded(Asset asset)
    {
        GetAudioData()?.SetAsset(asset.MetaData.Id);
        asset.OnAssetLoaded -= OnAssetLoaded;
    }

    /// <summary>
    /// Skipped when there is no text object or the text is null; an empty string is still written.
    /// </summary>
    private void SetText()
    {
        var data = GetTextData();
        if (data == null) { return; }

        var text = m_Data.Text;
        if (text == null) { return; }
        data.SetText(text);
    }

    private TextObjectData GetTextData()
    {
        var go = ObjectManager.Instance.GetObjectIdentifierData(m_Data.TextDisplayId)?.gameObject;
        if (go)
        {
            return go.GetComponent<TextObjectData>();
        }

        return null;
    }

    /// <summary>
    /// Example: Play on an unloaded asset sets m_DelayedPlay; while a clip is assigned but not yet
    /// playing, this returns true; the first call that sees playback clears the flag, and after the
    /// clip ends it returns false. With no clip assigned, it returns false even during a delayed
    /// play.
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
    /// Serializes the whole data object, which the file-loading constructor reads back.
    /// </summary>
    public override string GetExtraData(NodeFile nodeFile)
    {
        return JsonConvert.SerializeObject(m_Data);
    }

    /// <summary>
    /// Builds the three dropdowns and a text field; SetValueWithoutNotify fills the field without
    /// triggering OnTextChanged.
    /// </summary>
    public override void InsertVisual(NodeTreeVisualizer visualizer, VisualElement root, Vector2 position)
    {
        base.InsertVisual(visualizer, root, position);

        var elementFactory = NodeTree.ReferenceProvider.ElementFactory;
        CreateAudioAssetSelectionDropdown(NodeTree.ReferenceProvider.ElementFactory, m_ContentBox);
        CreateAudioPlayerObjectSelectionDropdown(NodeTree.ReferenceProvider.ElementFactory, m_ContentBox);
        CreateTextDisplayObjectSelectionDropdown(NodeTree.ReferenceProvider.ElementFactory, m_ContentBox);

        var textField = elementFactory.CreateTextField(null, "Text", TextFieldStyles.Small, "", "");
        textField.RegisterCallback<ChangeEvent<string>>(OnTextChanged);
        textField.SetValueWithoutNotify(m_Data.Text);
        m_NodeBox.Add(textField);
    }

    private void CreateAudioAssetSelectionDropdown(IUIElementFactory elementFactory, VisualElement window)
    {
        // Shows Guid.Empty when unset. Picking an asset stores its id and assigns it to the audio
        // object, loading it first if needed; choosing none clears the id.
        var assetSelectionDropdownField = elementFactory.CreateAssetSelectionDropdownField(null, AssetTypes.AudioSource, "Audio Asset", string.IsNullOrEmpty(m_Data.AudioAssetId) ? Guid.Empty : System.Guid.Parse(m_Data.AudioAssetId), (asset) =>
        {
            if (asset != null)
            {
                m_Data.AudioAssetId = asset.MetaData.Id.ToString();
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
                m_Data.AudioAssetId = string.Empty;
            }
        }, true, "None", LabelStyles.SubHeader);

        m_NodeBox.Add(assetSelectionDropdownField.DropdownField);
    }

    private void CreateAudioPlayerObjectSelectionDropdown(IUIElementFactory elementFactory, VisualElement window)
    {
        // The object list is filtered to objects with AudioData, the component that PlayAudio
        // requires.
        var objectSelectionDropdownField = elementFactory.CreateInspectorObjectSelectionDropdownField(window, "Audio Player Object", string.IsNullOrEmpty(m_Data.AudioSourceId) ? Guid.Empty : Guid.Parse(m_Data.AudioSourceId), typeof(AudioData), (obj) =>
        {
            if (obj != null)
            {
                m_Data.AudioSourceId = obj.GuidString;
            }
            else
            {
                m_Data.AudioSourceId = string.Empty;
            }
        }, true, "None");

        m_NodeBox.Add(objectSelectionDropdownField.DropdownField);
    }

    private void CreateTextDisplayObjectSelectionDropdown(IUIElementFactory elementFactory, VisualElement window)
    {
        var objectSelectionDropdownField = elementFactory.CreateInspectorObjectSelectionDropdownField(window, "Text Display", string.IsNullOrEmpty(m_Data.TextDisplayId) ? Guid.Empty : Guid.Parse(m_Data.TextDisplayId), typeof(TextObjectData), (obj) =>
        {
            if (obj != null)
            {
                m_Data.TextDisplayId = obj.GuidString;
            }
            else
            {
                m_Data.TextDisplayId = string.Empty;
            }
        }, true, "None");

        m_NodeBox.Add(objectSelectionDropdownField.DropdownField);
    }

    /// <summary>
    /// Reports the chosen audio asset as this node's only reference; falls back to the base result
    /// when the id is unset or not a valid GUID.
    /// </summary>
    public override List<Guid> GetAssetReferences()
    {
        if (m_Data != null && !string.IsNullOrEmpty(m_Data.AudioAssetId) && Guid.TryParse(m_Data.AudioAssetId, out var guid))
        {
            Debug.Log(guid);
            return new List<Guid> { guid };
        }
        return base.GetAssetReferences();
    }

    /// <summary>
    /// Stores every edit immediately, so the next Play or save uses the new text.
    /// </summary>
    protected virtual void OnTextChanged(ChangeEvent<string> evt)
    {
        m_Data.Text = evt.newValue;
    }
}
