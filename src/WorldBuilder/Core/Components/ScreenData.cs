using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    /// <summary>How a screen behaves for the visitor (the inspector's tab index is the value).</summary>
    public enum ScreenDataTypes
    {
        Solid,
        SolidAndTeleport,
        Grabbable
    }

    /// <summary>
    /// A flat screen (a quad of width x height) that shows a texture; base of the image, image collection, video and
    /// text screens. With a fixed width (or height) the other side follows the shown content's aspect ratio.
    /// Its saved fields are protected so that the subclasses keep them when copied on load.
    /// </summary>
    public class ScreenData : DataComponentBase
    {
        public enum ScreenTypes
        {
            Fixed_Width,
            Fixed_Height,
            Fixed_Width_And_Height
        }

        /// <summary>
        /// Child holding the quad; GetScreenRenderer finds it by this name or creates it.
        /// </summary>
        [JsonIgnore] protected const string SCREEN_GAME_OBJECT_NAME = "Screen";

        [JsonProperty("ScreenDataType")] protected ScreenDataTypes m_ScreenDataType = ScreenDataTypes.Solid;
        [JsonIgnore] public ScreenDataTypes ScreenDataType => m_ScreenDataType;

        [JsonProperty("FlyBack")] protected bool m_FlyBack;
        [JsonIgnore] public bool FlyBack => m_FlyBack;

        [JsonProperty("FlyBackDelay")] protected float m_FlyBackDelay = 1f;
        [JsonIgnore] public float FlyBackDelay => m_FlyBackDelay;

        [JsonProperty("FlyBackTime")] protected float m_FlyBackTime = 1f;
        [JsonIgnore] public float FlyBackTime => m_FlyBackTime;

        [JsonProperty("HasGravity")] protected bool m_HasGravity = true;
        [JsonIgnore] public bool HasGravity => m_HasGravity;

        [JsonProperty("OnGrabSignalConnector")] protected SignalConnector m_OnGrabSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Bool);
        [JsonIgnore] public SignalConnector OnGrabSignalConnector => m_OnGrabSignalConnector;

        [JsonProperty("ScreenType")] protected ScreenTypes m_ScreenType = ScreenTypes.Fixed_Width;
        [JsonIgnore] public ScreenTypes ScreenType => m_ScreenType;

        [JsonProperty("Width")] protected float m_Width = 1f;
        [JsonIgnore] public float Width => m_Width;

        [JsonProperty("Height")] protected float m_Height = 1f;
        [JsonIgnore] public float Height => m_Height;

        [JsonProperty("HasShadow")] protected bool m_HasShadow = true;
        [JsonIgnore] public bool HasShadow => m_HasShadow;

        /// <summary>Width / height of the shown content.</summary>
        [JsonIgnore] protected float m_AspectRatio = 1f;
        /// <summary>
        /// Cached by GetScreenRenderer.
        /// </summary>
        [JsonIgnore] protected MeshRenderer m_ScreenRenderer;

        public override void AfterDeserialization()
        {
            m_OnGrabSignalConnector.Setup();
            // The saved width and height are applied unchanged; the free side is refitted only
            // once content sets a texture.
            ApplySize();
        }

        public void ChangeScreenDataType(ScreenDataTypes screenDataType) => m_ScreenDataType = screenDataType;

        public void ToggleFlyBack(bool flyBack) => m_FlyBack = flyBack;

        public void ChangeFlyBackDelay(float delay) => m_FlyBackDelay = delay;

        public void ChangeFlyBackTime(float time) => m_FlyBackTime = time;

        public void SetGravity(bool hasGravity) => m_HasGravity = hasGravity;

        public void ChangeScreenType(ScreenTypes screenType)
        {
            m_ScreenType = screenType;
            // Refits the free side to the current content at once.
            FitToAspectRatio();
        }

        /// <summary>Sets the height; unless ignoreAspectRatio, a screen of fixed height takes its width from the content.</summary>
        public void ChangeHeight(float height, bool ignoreAspectRatio)
        {
            m_Height = height;
            // Example: height 2 with aspect ratio 1.5 gives width 3.
            if (!ignoreAspectRatio && m_ScreenType == ScreenTypes.Fixed_Height)
            {
                m_Width = height * m_AspectRatio;
            }
            ApplySize();
        }

        /// <summary>Sets the width; unless ignoreAspectRatio, a screen of fixed width takes its height from the content.</summary>
        public void ChangeWidth(float width, bool ignoreAspectRatio)
        {
            m_Width = width;
            // The positive check avoids dividing by zero. Example: width 3 with aspect ratio 1.5
            // gives height 2.
            if (!ignoreAspectRatio && m_ScreenType == ScreenTypes.Fixed_Width && m_AspectRatio > 0f)
            {
                m_Height = width / m_AspectRatio;
            }
            ApplySize();
        }

        public void ChangeHasShadow(bool hasShadow)
        {
            m_HasShadow = hasShadow;
            ApplySize();
        }

        /// <summary>Shows the texture on the screen and fits the screen to its aspect ratio.</summary>
        protected void SetScreenTexture(Texture texture)
        {
            // Sets the texture on the shared material, so every renderer using that material shows
            // it.
            GetScreenRenderer().sharedMaterial.mainTexture = texture;
            // A null or zero-sized texture keeps the previous aspect ratio.
            if (texture != null && texture.width > 0 && texture.height > 0)
            {
                // Example: 1920 x 1080 gives about 1.78.
                m_AspectRatio = (float)texture.width / texture.height;
            }
            FitToAspectRatio();
        }

        protected MeshRenderer GetScreenRenderer()
        {
            if (m_ScreenRenderer == null)
            {
                // An existing child with this name is reused instead of adding a second quad.
                Transform screen = transform.Find(SCREEN_GAME_OBJECT_NAME);
                if (screen == null)
                {
                    screen = GameObject.CreatePrimitive(PrimitiveType.Quad).transform;
                    screen.name = SCREEN_GAME_OBJECT_NAME;
                    // worldPositionStays false puts the quad at the parent's origin.
                    screen.SetParent(transform, false);
                    screen.GetComponent<MeshRenderer>().sharedMaterial = MaterialHelper.CreateURPLitMaterial();
                }
                m_ScreenRenderer = screen.GetComponent<MeshRenderer>();
            }
            return m_ScreenRenderer;
        }

        private void FitToAspectRatio()
        {
            // Fixed_Width_And_Height also goes through ChangeWidth, which then keeps both sides
            // and only reapplies the size.
            if (m_ScreenType == ScreenTypes.Fixed_Height)
                ChangeHeight(m_Height, false);
            else
                ChangeWidth(m_Width, false);
        }

        private void ApplySize()
        {
            MeshRenderer screenRenderer = GetScreenRenderer();
            // The primitive quad is 1 x 1 unit, so its scale equals the screen's size in units.
            screenRenderer.transform.localScale = new Vector3(m_Width, m_Height, 1f);
            screenRenderer.shadowCastingMode = m_HasShadow ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }
}
