/*
 * Shows the frames of an image collection asset on the screen one at a time.
 * ChangeImageCollectionAsset loads the frame list, ShowImage clamps the index and hands that
 * frame's texture to SetScreenTexture, PreviousImage and NextImage step with optional wraparound,
 * and Update advances while autoplay is on. Three bool signal connectors drive autoplay and
 * stepping.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// A screen showing the images of an image collection asset one at a time: stepped by the previous/next
    /// buttons and signals, or played automatically every display interval (optionally looping).
    /// </summary>
    public class ImageCollectionScreenData : ScreenData
    {
        [JsonProperty("AssetGuid")] private string m_AssetGuid = "";
        [JsonIgnore] public string AssetGuid => m_AssetGuid;

        /// <summary>
        /// Saved so that loading reopens the collection at the same frame; clamped against the
        /// frame count when shown.
        /// </summary>
        [JsonProperty("CurrentIndex")] private int m_CurrentIndex;
        [JsonIgnore] public int CurrentIndex => m_CurrentIndex;

        [JsonProperty("IsLooping")] private bool m_IsLooping = true;
        [JsonIgnore] public bool IsLooping => m_IsLooping;

        [JsonProperty("AutoPlay")] private bool m_AutoPlay;
        [JsonIgnore] public bool AutoPlay => m_AutoPlay;

        [JsonProperty("DisplayInterval")] private float m_DisplayInterval = 1f;
        [JsonIgnore] public float DisplayInterval => m_DisplayInterval;

        [JsonProperty("AutoPlaySignalConnector")] private SignalConnector m_AutoPlaySignalConnector = new SignalConnector(SignalTypes.Bool, SignalTypes.Unknown);
        [JsonIgnore] public SignalConnector AutoPlaySignalConnector => m_AutoPlaySignalConnector;

        [JsonProperty("PreviousImageSignalConnector")] private SignalConnector m_PreviousImageSignalConnector = new SignalConnector(SignalTypes.Bool, SignalTypes.Unknown);
        [JsonIgnore] public SignalConnector PreviousImageSignalConnector => m_PreviousImageSignalConnector;

        [JsonProperty("NextImageSignalConnector")] private SignalConnector m_NextImageSignalConnector = new SignalConnector(SignalTypes.Bool, SignalTypes.Unknown);
        [JsonIgnore] public SignalConnector NextImageSignalConnector => m_NextImageSignalConnector;

        [JsonIgnore] private List<TextureFrame> m_Images;
        [JsonIgnore] private float m_TimeSinceLastImage;

        private void Awake()
        {
            ListenToSignals();
        }

        private void Update()
        {
            if (!m_AutoPlay || m_Images == null || m_Images.Count == 0)
                return;

            m_TimeSinceLastImage += Time.deltaTime;
            // The timer adds up frame times, so with an interval of 1 at 60 frames per second it
            // advances after roughly 60 updates.
            if (m_TimeSinceLastImage >= m_DisplayInterval)
            {
                NextImage();
            }
        }

        public override List<string> GetAssetReferences()
        {
            // Lists the guid only when it parses to a non-empty guid, so a screen without an asset
            // requests nothing before loading.
            return Guid.TryParse(m_AssetGuid, out Guid id) && id != Guid.Empty ? new List<string> { m_AssetGuid } : null;
        }

        public override void AfterDeserialization()
        {
            base.AfterDeserialization();
            // Attaching again after the saved values arrive puts the handlers on the connector
            // objects the fields hold now; the remove-then-add in ListenToSignals keeps one
            // subscription each.
            ListenToSignals();
            m_AutoPlaySignalConnector.Setup();
            m_PreviousImageSignalConnector.Setup();
            m_NextImageSignalConnector.Setup();
            // An unparsable guid counts as no asset; ShowImage clamps the saved index, so index 7
            // in a 5-frame collection shows frame 4.
            ChangeImageCollectionAsset(Guid.TryParse(m_AssetGuid, out Guid id) ? id : Guid.Empty, m_CurrentIndex);
        }

        public void SetAsset(Guid assetGuid) => ChangeImageCollectionAsset(assetGuid, 0);

        public void ChangeImageCollectionAsset(Guid assetGuid, int index)
        {
            m_AssetGuid = assetGuid.ToString();
            m_Images = GetObjectFromAssetGuid<List<TextureFrame>>(assetGuid);
            ShowImage(index);
        }

        public void ChangeIsLooping(bool isLooping) => m_IsLooping = isLooping;

        public void SetAutoPlay(bool autoPlay)
        {
            m_AutoPlay = autoPlay;
            // Resetting the timer makes the first automatic step come a full interval after
            // autoplay starts.
            m_TimeSinceLastImage = 0f;
        }

        public void ChangeDisplayInterval(float displayInterval) => m_DisplayInterval = displayInterval;

        public void PreviousImage()
        {
            // At the first frame it wraps to the last only when looping.
            if (m_CurrentIndex > 0)
                ShowImage(m_CurrentIndex - 1);
            else if (m_IsLooping && m_Images != null)
                ShowImage(m_Images.Count - 1);
        }

        public void NextImage()
        {
            // With 3 frames at index 2, looping shows frame 0; otherwise only the timer restarts,
            // so autoplay retries each interval without moving.
            if (m_Images != null && m_CurrentIndex < m_Images.Count - 1)
                ShowImage(m_CurrentIndex + 1);
            else if (m_IsLooping)
                ShowImage(0);
            else
                m_TimeSinceLastImage = 0f;
        }

        private void ShowImage(int index)
        {
            m_TimeSinceLastImage = 0f;
            // A missing or empty list pins the index to 0 and clears the texture.
            m_CurrentIndex = m_Images == null || m_Images.Count == 0 ? 0 : Mathf.Clamp(index, 0, m_Images.Count - 1);
            SetScreenTexture(m_Images == null || m_Images.Count == 0 ? null : m_Images[m_CurrentIndex].Texture);
        }

        private void ListenToSignals()
        {
            m_AutoPlaySignalConnector.IncomingBoolActions -= OnAutoPlaySignal;
            m_AutoPlaySignalConnector.IncomingBoolActions += OnAutoPlaySignal;
            m_PreviousImageSignalConnector.IncomingBoolActions -= OnPreviousImageSignal;
            m_PreviousImageSignalConnector.IncomingBoolActions += OnPreviousImageSignal;
            m_NextImageSignalConnector.IncomingBoolActions -= OnNextImageSignal;
            m_NextImageSignalConnector.IncomingBoolActions += OnNextImageSignal;
        }

        private void OnAutoPlaySignal(bool oldValue, bool newValue) => SetAutoPlay(newValue);

        private void OnPreviousImageSignal(bool oldValue, bool newValue)
        {
            // Only a true value steps, so the signal falling back to false does not step again.
            if (newValue) PreviousImage();
        }

        private void OnNextImageSignal(bool oldValue, bool newValue)
        {
            if (newValue) NextImage();
        }
    }
}
