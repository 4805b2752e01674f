/*
 * Mirrors its saved settings onto a Light component on the same object, adding one if needed.
 * Every setter stores its value and calls ApplyLight, which rewrites all of the light's
 * properties; incoming float signals on the range and intensity connectors go through the same
 * setters.
 */
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    /// <summary>A light of the location (type, spot angles, colour, range, intensity, shadows); range and intensity follow incoming float signals.</summary>
    public class LightData : DataComponentBase
    {
        [JsonProperty("Type")] private LightType m_Type = LightType.Point;
        [JsonIgnore] public LightType Type => m_Type;

        /// <summary>
        /// The default inner cone of 21.8 sits below the outer 30; both values are passed to the
        /// light as given.
        /// </summary>
        [JsonProperty("InnerSpotAngle")] private float m_InnerSpotAngle = 21.8f;
        [JsonIgnore] public float InnerSpotAngle => m_InnerSpotAngle;

        [JsonProperty("OuterSpotAngle")] private float m_OuterSpotAngle = 30f;
        [JsonIgnore] public float OuterSpotAngle => m_OuterSpotAngle;

        [JsonProperty("Color")] private Color m_Color = Color.white;
        [JsonIgnore] public Color Color => m_Color;

        [JsonProperty("Range")] private float m_Range = 10f;
        [JsonIgnore] public float Range => m_Range;

        [JsonProperty("RangeSignalConnector")] private SignalConnector m_RangeSignalConnector = new SignalConnector(SignalTypes.Float, SignalTypes.Unknown);
        [JsonIgnore] public SignalConnector RangeSignalConnector => m_RangeSignalConnector;

        [JsonProperty("Intensity")] private float m_Intensity = 1f;
        [JsonIgnore] public float Intensity => m_Intensity;

        [JsonProperty("IntensitySignalConnector")] private SignalConnector m_IntensitySignalConnector = new SignalConnector(SignalTypes.Float, SignalTypes.Unknown);
        [JsonIgnore] public SignalConnector IntensitySignalConnector => m_IntensitySignalConnector;

        [JsonProperty("IsShadowEnabled")] private bool m_IsShadowEnabled = true;
        [JsonIgnore] public bool IsShadowEnabled => m_IsShadowEnabled;

        [JsonIgnore] private Light m_Light;

        private void Awake()
        {
            // Running on Awake gives a newly added component a Light with these defaults at once,
            // before any saved values arrive.
            ApplyLight();
        }

        public override void AfterDeserialization()
        {
            // Reapplies after the saved values arrive, so the light takes them and the handlers
            // attach to the connectors the fields now hold.
            ApplyLight();
            m_RangeSignalConnector.Setup();
            m_IntensitySignalConnector.Setup();
        }

        public void ChangeLightType(LightType type) { m_Type = type; ApplyLight(); }
        public void ChangeInnerSpotAngle(float angle) { m_InnerSpotAngle = angle; ApplyLight(); }
        public void ChangeOuterSpotAngle(float angle) { m_OuterSpotAngle = angle; ApplyLight(); }
        public void ChangeColor(Color color) { m_Color = color; ApplyLight(); }
        public void ChangeRange(float range) { m_Range = range; ApplyLight(); }
        public void ChangeIntensity(float intensity) { m_Intensity = intensity; ApplyLight(); }
        public void ChangeIsShadowEnabled(bool isShadowEnabled) { m_IsShadowEnabled = isShadowEnabled; ApplyLight(); }

        /// <summary>
        /// The old value is ignored; each signal value is applied like an inspector change.
        /// </summary>
        private void OnIncomingRange(float oldValue, float newValue) => ChangeRange(newValue);
        private void OnIncomingIntensity(float oldValue, float newValue) => ChangeIntensity(newValue);

        private void ApplyLight()
        {
            // Removing before adding keeps each handler subscribed once, since ApplyLight runs on
            // every change.
            m_RangeSignalConnector.IncomingFloatActions -= OnIncomingRange;
            m_RangeSignalConnector.IncomingFloatActions += OnIncomingRange;
            m_IntensitySignalConnector.IncomingFloatActions -= OnIncomingIntensity;
            m_IntensitySignalConnector.IncomingFloatActions += OnIncomingIntensity;

            // AddOrGetComponent reuses an existing Light rather than adding a second one.
            m_Light = AddOrGetComponent<Light>();
            m_Light.type = m_Type;
            m_Light.innerSpotAngle = m_InnerSpotAngle;
            m_Light.spotAngle = m_OuterSpotAngle;
            m_Light.color = m_Color;
            m_Light.range = m_Range;
            m_Light.intensity = m_Intensity;
            // Shadows are either soft or off; hard shadows are never set here.
            m_Light.shadows = m_IsShadowEnabled ? LightShadows.Soft : LightShadows.None;
        }
    }
}
