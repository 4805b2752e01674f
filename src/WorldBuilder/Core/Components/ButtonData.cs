/*
 * Holds the saved settings of a location button and keeps its runtime parts in step with them: a
 * BoxCollider sized to the dimensions, an AudioSource for the click sound, and the top and bottom
 * model children found by name. AfterDeserialization rebuilds these parts from the stored GUID
 * strings, and the Set and Change methods update both the stored value and the live object.
 * InvokeTestPush turns a press or release into bool values on the clicked connector according to
 * the push mode, and m_IsOn carries the toggle or held state between calls.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    /// <summary>How a pushed button reports to its clicked signal.</summary>
    public static class ButtonPhysics
    {
        /// <summary>Click: a true/false pulse per push; Toggle: flips per push; Hold: true while held.</summary>
        public enum PushMode
        {
            /// <summary>
            /// With Click, each press sends true and then false, and a release sends nothing.
            /// </summary>
            Click,
            Toggle,
            Hold
        }
    }

    /// <summary>
    /// A button of the location: a UI-style panel (icon, text, colours) or a pair of models (a moving top on a fixed
    /// bottom). Pushing it (while the logic runs) plays its sound and sets the outgoing clicked signal by its push mode.
    /// </summary>
    public class ButtonData : DataComponentBase
    {
        public enum ButtonMode { UI, Mesh }

        public enum IconPlacement { Center, Left, Right, Top, Bottom }

        /// <summary>
        /// These names are how model children are created, found, transformed and replaced, so a
        /// renamed child is no longer treated as a model.
        /// </summary>
        [JsonIgnore] private const string MODEL_TOP_GAME_OBJECT_NAME = "ModelTop";
        [JsonIgnore] private const string MODEL_BOTTOM_GAME_OBJECT_NAME = "ModelBottom";

        [JsonProperty("IsActive")] private bool m_IsActive = true;
        [JsonIgnore] public bool IsActive => m_IsActive;
        [JsonProperty("ButtonDimensions")] private Vector3 m_ButtonDimensions = new Vector3(0.2f, 0.1f, 0.05f);
        [JsonIgnore] public Vector3 ButtonDimensions => m_ButtonDimensions;
        [JsonProperty("ClickedSignalConnector")] private SignalConnector m_ClickedSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Bool);
        [JsonIgnore] public SignalConnector ClickedSignalConnector => m_ClickedSignalConnector;

        /// <summary>
        /// Asset references are stored as GUID strings, and an empty string means no asset.
        /// </summary>
        [JsonProperty("AudioAssetGuid")] private string m_AudioAssetGuid = "";
        [JsonIgnore] public string AudioAssetGuid => m_AudioAssetGuid;
        [JsonProperty("ClickedSoundVolume")] private float m_ClickedSoundVolume = 1f;
        [JsonIgnore] public float ClickedSoundVolume => m_ClickedSoundVolume;

        [JsonProperty("ButtonMode")] private ButtonMode m_ButtonMode = ButtonMode.UI;
        [JsonIgnore] public ButtonMode CurrentButtonMode => m_ButtonMode;
        [JsonProperty("PushMode")] private ButtonPhysics.PushMode m_PushMode = ButtonPhysics.PushMode.Click;
        [JsonIgnore] public ButtonPhysics.PushMode CurrentPushMode => m_PushMode;

        [JsonProperty("ImageAssetGuid")] private string m_ImageAssetGuid = "";
        [JsonIgnore] public string ImageAssetGuid => m_ImageAssetGuid;
        [JsonProperty("IconPlacement")] private IconPlacement m_IconPlacement = IconPlacement.Center;
        [JsonIgnore] public IconPlacement CurrentIconPlacement => m_IconPlacement;
        [JsonProperty("IconSize")] private float m_IconSize = 0.5f;
        [JsonIgnore] public float IconSize => m_IconSize;
        [JsonProperty("IconColor")] private Color m_IconColor = Color.white;
        [JsonIgnore] public Color IconColor => m_IconColor;

        [JsonProperty("Text")] private string m_Text = "";
        [JsonIgnore] public string Text => m_Text;
        [JsonProperty("TextSize")] private float m_TextSize = 24f;
        [JsonIgnore] public float TextSize => m_TextSize;
        [JsonProperty("TextColor")] private Color m_TextColor = Color.black;
        [JsonIgnore] public Color TextColor => m_TextColor;
        [JsonProperty("HorizontalTextAlignment")] private HorizontalAlignmentOptions m_HorizontalTextAlignment = HorizontalAlignmentOptions.Center;
        [JsonIgnore] public HorizontalAlignmentOptions HorizontalTextAlignment => m_HorizontalTextAlignment;
        [JsonProperty("VerticalTextAlignment")] private VerticalAlignmentOptions m_VerticalTextAlignment = VerticalAlignmentOptions.Middle;
        [JsonIgnore] public VerticalAlignmentOptions VerticalTextAlignment => m_VerticalTextAlignment;

        [JsonProperty("ButtonBackgroundColor")] private Color m_ButtonBackgroundColor = Color.white;
        [JsonIgnore] public Color ButtonBackgroundColor => m_ButtonBackgroundColor;
        [JsonProperty("NormalColor")] private Color m_NormalColor = Color.gray;
        [JsonIgnore] public Color NormalColor => m_NormalColor;
        [JsonProperty("PushedColor")] private Color m_PushedColor = Color.white;
        [JsonIgnore] public Color PushedColor => m_PushedColor;
        [JsonProperty("ClickedColor")] private Color m_ClickedColor = Color.green;
        [JsonIgnore] public Color ClickedColor => m_ClickedColor;
        [JsonProperty("DeactivatedColor")] private Color m_DeactivatedColor = Color.black;
        [JsonIgnore] public Color DeactivatedColor => m_DeactivatedColor;
        [JsonProperty("BorderWidth")] private float m_BorderWidth = 2f;
        [JsonIgnore] public float BorderWidth => m_BorderWidth;
        [JsonProperty("Padding")] private float m_Padding = 4f;
        [JsonIgnore] public float Padding => m_Padding;

        [JsonProperty("ModelTopAssetGuid")] private string m_ModelTopAssetGuid = "";
        [JsonIgnore] public string ModelTopAssetGuid => m_ModelTopAssetGuid;
        [JsonProperty("ModelBottomAssetGuid")] private string m_ModelBottomAssetGuid = "";
        [JsonIgnore] public string ModelBottomAssetGuid => m_ModelBottomAssetGuid;
        [JsonProperty("UserRotationModelTop")] private Vector3 m_UserRotationModelTop;
        [JsonIgnore] public Vector3 UserRotationModelTop => m_UserRotationModelTop;
        [JsonProperty("UserScaleFactorModelBottom")] private float m_UserScaleFactorModelBottom = 1f;
        [JsonIgnore] public float UserScaleFactorModelBottom => m_UserScaleFactorModelBottom;
        [JsonProperty("UserPositionOffsetModelBottom")] private Vector3 m_UserPositionOffsetModelBottom;
        [JsonIgnore] public Vector3 UserPositionOffsetModelBottom => m_UserPositionOffsetModelBottom;
        [JsonProperty("UserRotationModelBottom")] private Vector3 m_UserRotationModelBottom;
        [JsonIgnore] public Vector3 UserRotationModelBottom => m_UserRotationModelBottom;

        /// <summary>The toggle state (Toggle mode) or whether the button is held down.</summary>
        [JsonIgnore] private bool m_IsOn;
        /// <summary>
        /// m_IsOn is not saved. It is reset to false after deserialization and on every push-mode
        /// change.
        /// </summary>
        [JsonIgnore] public bool IsOn => m_IsOn;
        [JsonIgnore] private AudioSource m_AudioSource;

        private void Awake()
        {
            // Awake sizes the collider for a newly added button. AfterDeserialization applies the
            // loaded dimensions again.
            AddOrGetComponent<BoxCollider>().size = m_ButtonDimensions;
        }

        public override List<string> GetAssetReferences()
        {
            List<string> references = new List<string>();
            foreach (string guid in new[] { m_AudioAssetGuid, m_ImageAssetGuid, m_ModelTopAssetGuid, m_ModelBottomAssetGuid })
            {
                // Only strings that parse to a non-empty GUID count. For example, a button with
                // only a click sound returns a list with one entry.
                if (Guid.TryParse(guid, out Guid id) && id != Guid.Empty)
                    references.Add(guid);
            }
            // The method returns null, not an empty list, when the button references no asset.
            return references.Count > 0 ? references : null;
        }

        public override void AfterDeserialization()
        {
            // The connector is set up before any push can set values on it. m_IsOn is reset so
            // that a loaded button starts off.
            m_ClickedSignalConnector.Setup();
            m_IsOn = false;
            AddOrGetComponent<BoxCollider>().size = m_ButtonDimensions;
            // ParseGuid turns an empty or malformed string into Guid.Empty, which clears the sound
            // or removes the model.
            SetClickedSound(ParseGuid(m_AudioAssetGuid));
            SetModelTop(ParseGuid(m_ModelTopAssetGuid));
            // SetModelTop clears the bottom when it produces no top model, so by the time this
            // line reads the field, a saved bottom without a loadable top is already empty.
            SetModelBottom(ParseGuid(m_ModelBottomAssetGuid));
        }

        /// <summary>Pushes (pressed) or releases the button, as a visitor would.</summary>
        public void InvokeTestPush(bool pressed)
        {
            // An inactive button ignores both presses and releases.
            if (!m_IsActive)
                return;

            // The sound plays only on a press, in every mode, and only if a clip is loaded.
            if (pressed && m_AudioSource != null && m_AudioSource.clip != null)
                m_AudioSource.Play();

            switch (m_PushMode)
            {
                case ButtonPhysics.PushMode.Click:
                    if (pressed)
                    {
                        m_ClickedSignalConnector.SetBool(true, true);
                        m_ClickedSignalConnector.SetBool(false, true);
                    }
                    break;
                case ButtonPhysics.PushMode.Toggle:
                    if (pressed)
                    {
                        // Toggle flips on each press and ignores releases. For example, three
                        // presses send true, false, true.
                        m_IsOn = !m_IsOn;
                        m_ClickedSignalConnector.SetBool(m_IsOn, true);
                    }
                    break;
                case ButtonPhysics.PushMode.Hold:
                    // Hold follows the press state directly: a press sends true and a release
                    // sends false.
                    m_IsOn = pressed;
                    m_ClickedSignalConnector.SetBool(pressed, true);
                    break;
            }
        }

        public void ChangeIsActive(bool isActive) => m_IsActive = isActive;

        public void ChangeButtonDimensions(Vector3 oldDimensions, Vector3 newDimensions)
        {
            m_ButtonDimensions = newDimensions;
            // The collider is resized together with the stored value, so the hit area matches the
            // new size.
            AddOrGetComponent<BoxCollider>().size = newDimensions;
        }

        public void SetClickedSound(Guid audioAssetGuid)
        {
            // Guid.Empty is stored as an empty string, so GetAssetReferences skips it.
            m_AudioAssetGuid = audioAssetGuid == Guid.Empty ? "" : audioAssetGuid.ToString();
            // The AudioSource is created even when no sound is set, and its clip may be null.
            // playOnAwake is turned off so that only pushes play it.
            m_AudioSource = AddOrGetComponent<AudioSource>();
            m_AudioSource.playOnAwake = false;
            m_AudioSource.clip = GetObjectFromAssetGuid<AudioClip>(audioAssetGuid);
            // The volume comes from the stored field, so a reloaded button keeps its chosen
            // volume.
            m_AudioSource.volume = m_ClickedSoundVolume;
        }

        public void ChangeClickedSoundVolume(float volume)
        {
            m_ClickedSoundVolume = volume;
            // Before any sound is set, the source may not exist. The value is stored and applied
            // later by SetClickedSound.
            if (m_AudioSource != null)
                m_AudioSource.volume = volume;
        }

        public void ChangeButtonMode(ButtonMode buttonMode) => m_ButtonMode = buttonMode;
        /// <summary>
        /// The state is reset so that a toggle or held state from the old mode does not carry over.
        /// </summary>
        public void ChangePushMode(ButtonPhysics.PushMode pushMode) { m_PushMode = pushMode; m_IsOn = false; }
        public void SetImage(Guid imageAssetGuid) => m_ImageAssetGuid = imageAssetGuid == Guid.Empty ? "" : imageAssetGuid.ToString();
        public void ChangeIconPlacement(IconPlacement iconPlacement) => m_IconPlacement = iconPlacement;
        public void ChangeIconSize(float iconSize) => m_IconSize = iconSize;
        public void ChangeIconColor(Color color) => m_IconColor = color;
        public void SetText(string text) => m_Text = text;
        public void ChangeTextSize(float textSize) => m_TextSize = textSize;
        public void ChangeTextColor(Color color) => m_TextColor = color;
        public void ChangeTextAligmentHorizontal(HorizontalAlignmentOptions alignment) => m_HorizontalTextAlignment = alignment;
        public void ChangeTextAligmentVertical(VerticalAlignmentOptions alignment) => m_VerticalTextAlignment = alignment;
        public void SetButtonBackgroundColor(Color color) => m_ButtonBackgroundColor = color;
        public void ChangeNormalColor(Color color) => m_NormalColor = color;
        public void ChangePushedColor(Color color) => m_PushedColor = color;
        public void ChangeClickedColor(Color color) => m_ClickedColor = color;
        public void ChangeDeactivatedColor(Color color) => m_DeactivatedColor = color;
        public void ChangeBorderWidth(float borderWidth) => m_BorderWidth = borderWidth;
        public void ChangePadding(float padding) => m_Padding = padding;

        /// <summary>Sets the moving top model (Guid.Empty removes it); returns an error text, empty if it was set.</summary>
        public string SetModelTop(Guid modelAssetGuid)
        {
            string error = SetModel(MODEL_TOP_GAME_OBJECT_NAME, modelAssetGuid, out Transform model);
            // The GUID is stored only when a model instance was created. An empty GUID or any
            // failure leaves an empty string.
            m_ModelTopAssetGuid = model == null ? "" : modelAssetGuid.ToString();
            if (model == null)
                SetModelBottom(Guid.Empty);
            // The stored rotation is applied again to the new instance.
            ChangeUserRotationModelTop(m_UserRotationModelTop);
            return error;
        }

        /// <summary>Sets the fixed bottom model (Guid.Empty removes it); returns an error text, empty if it was set.</summary>
        public string SetModelBottom(Guid modelAssetGuid)
        {
            string error = SetModel(MODEL_BOTTOM_GAME_OBJECT_NAME, modelAssetGuid, out Transform model);
            m_ModelBottomAssetGuid = model == null ? "" : modelAssetGuid.ToString();
            // The stored scale, offset and rotation are applied again to the newly created bottom
            // model.
            ChangeUserScaleFactorModelBottom(m_UserScaleFactorModelBottom);
            ChangeUserPositionOffsetModelBottom(m_UserPositionOffsetModelBottom);
            ChangeUserRotationModelBottom(m_UserRotationModelBottom);
            return error;
        }

        public void ChangeUserRotationModelTop(Vector3 rotation)
        {
            m_UserRotationModelTop = rotation;
            Transform model = transform.Find(MODEL_TOP_GAME_OBJECT_NAME);
            // Without a model, only the stored value changes. It is applied when a model is set
            // later.
            if (model != null) model.localEulerAngles = rotation;
        }

        public void ChangeUserScaleFactorModelBottom(float scaleFactor)
        {
            m_UserScaleFactorModelBottom = scaleFactor;
            Transform model = transform.Find(MODEL_BOTTOM_GAME_OBJECT_NAME);
            if (model != null) model.localScale = Vector3.one * scaleFactor;
        }

        public void ChangeUserPositionOffsetModelBottom(Vector3 offset)
        {
            m_UserPositionOffsetModelBottom = offset;
            Transform model = transform.Find(MODEL_BOTTOM_GAME_OBJECT_NAME);
            if (model != null) model.localPosition = offset;
        }

        public void ChangeUserRotationModelBottom(Vector3 rotation)
        {
            m_UserRotationModelBottom = rotation;
            Transform model = transform.Find(MODEL_BOTTOM_GAME_OBJECT_NAME);
            if (model != null) model.localEulerAngles = rotation;
        }

        private string SetModel(string childName, Guid modelAssetGuid, out Transform model)
        {
            model = null;
            Transform oldModel = transform.Find(childName);
            if (oldModel != null)
            {
                // Destroy takes effect at the end of the frame. Renaming the old child stops
                // transform.Find, including in the calls that re-apply transforms right after
                // this, from finding it instead of the new instance.
                oldModel.name += " (Removed)";
                Destroy(oldModel.gameObject);
            }

            if (modelAssetGuid == Guid.Empty)
                return "";

            GameObject prefab = GetObjectFromAssetGuid<GameObject>(modelAssetGuid);
            // When the asset gives no GameObject, an error text is returned and the old model is
            // already gone.
            if (prefab == null)
                return "The asset is not a loaded model.";
            // The search includes inactive children, so a model whose meshes are all disabled
            // still passes.
            if (prefab.GetComponentsInChildren<MeshFilter>(true).Length == 0)
                return "The model has no mesh.";

            // The instance is parented under the button and renamed so that the Find calls locate
            // it.
            GameObject instance = Instantiate(prefab, transform);
            instance.name = childName;
            model = instance.transform;
            return "";
        }

        /// <summary>
        /// A null, empty or malformed string becomes Guid.Empty.
        /// </summary>
        private static Guid ParseGuid(string guid) => Guid.TryParse(guid, out Guid id) ? id : Guid.Empty;
    }
}
