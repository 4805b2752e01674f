/*
 * Keeps a visibility flag and applies it by enabling or disabling every Renderer on the object and
 * its children, inactive ones included. An incoming bool signal sets the flag without sending it
 * back out. ChangeVisibility also reports the new value on the outgoing signal.
 */
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    /// <summary>Shows or hides the renderers of an object; an incoming bool signal switches it, an outgoing one reports it.</summary>
    public class VisibilityData : DataComponentBase
    {
        [JsonProperty("IsVisible")] private bool m_IsVisible = true;
        [JsonIgnore] public bool IsVisible => m_IsVisible;

        [JsonProperty("IsVisibleSignalConnector")] private SignalConnector m_IsVisibleSignalConnector = new SignalConnector(SignalTypes.Bool, SignalTypes.Bool);
        [JsonIgnore] public SignalConnector IsVisibleSignalConnector => m_IsVisibleSignalConnector;

        private void Awake()
        {
            // Subscribing in Awake makes incoming signals work even for an object that is never
            // loaded.
            m_IsVisibleSignalConnector.IncomingBoolActions += OnIncomingVisibility;
        }

        public override void AfterDeserialization()
        {
            m_IsVisibleSignalConnector.Setup();
            // Removing before adding keeps a single handler whether or not the Awake subscription
            // survives Setup.
            m_IsVisibleSignalConnector.IncomingBoolActions -= OnIncomingVisibility;
            m_IsVisibleSignalConnector.IncomingBoolActions += OnIncomingVisibility;
            ApplyVisibility();
        }

        public void ChangeVisibility(bool isVisible)
        {
            m_IsVisible = isVisible;
            ApplyVisibility();
            m_IsVisibleSignalConnector.SetBool(isVisible, true);
        }

        /// <summary>
        /// Incoming values are only applied, not re-sent, so a connected signal is not echoed.
        /// </summary>
        private void OnIncomingVisibility(bool oldValue, bool newValue)
        {
            m_IsVisible = newValue;
            ApplyVisibility();
        }

        private void ApplyVisibility()
        {
            // Inactive children count too, so renderers that become active later already have the
            // right state.
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
            {
                renderer.enabled = m_IsVisible;
            }
        }
    }
}
