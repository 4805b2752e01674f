/*
 * Drives a VideoPlayer with URL source that renders onto the screen's renderer by material
 * override. The URL comes either from an asset, whose object is read as a string, or is given
 * directly. SetAsset keeps both the guid and the resolved URL, and loading prefers the guid when
 * it parses. Update checks IsPlaying every frame and sends the bool signal only when the value
 * differs from the last one sent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Video;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    /// <summary>A screen playing a video asset or URL; an outgoing bool signal reports whether it plays.</summary>
    public class VideoScreenData : ScreenData
    {
        [JsonProperty("AssetGuid")] private string m_AssetGuid = "";
        [JsonIgnore] public string AssetGuid => m_AssetGuid;

        [JsonProperty("VideoUrl")] private string m_VideoUrl = "";
        [JsonIgnore] public string VideoUrl => m_VideoUrl;

        [JsonProperty("PlayOnStart")] private bool m_PlayOnStart;
        [JsonIgnore] public bool PlayOnStart => m_PlayOnStart;

        [JsonProperty("IsLooping")] private bool m_IsLooping;
        [JsonIgnore] public bool IsLooping => m_IsLooping;

        [JsonProperty("IsPlayingSignalConnector")] private SignalConnector m_IsPlayingSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Bool);
        [JsonIgnore] public SignalConnector IsPlayingSignalConnector => m_IsPlayingSignalConnector;

        [JsonIgnore] public bool IsPlaying => m_VideoPlayer != null && m_VideoPlayer.isPlaying;

        [JsonIgnore] private VideoPlayer m_VideoPlayer;
        [JsonIgnore] private bool m_WasPlaying;

        private void Awake()
        {
            // Setting up here lets the Change and playback methods use the player before anything
            // is loaded.
            SetupVideoPlayer();
        }

        private void Update()
        {
            // Edge detection: starting playback moves IsPlaying from false to true, and one true
            // signal goes out. Nothing more is sent until it stops.
            if (IsPlaying != m_WasPlaying)
            {
                m_WasPlaying = IsPlaying;
                m_IsPlayingSignalConnector.SetBool(m_WasPlaying, true);
            }
        }

        public override List<string> GetAssetReferences()
        {
            return Guid.TryParse(m_AssetGuid, out Guid id) && id != Guid.Empty ? new List<string> { m_AssetGuid } : null;
        }

        public override void AfterDeserialization()
        {
            base.AfterDeserialization();
            SetupVideoPlayer();
            m_IsPlayingSignalConnector.Setup();
            // After a reset, a player that is already running is reported on the next Update. A
            // stopped player sends nothing.
            m_WasPlaying = false;
            // An empty or unparsable guid falls back to the saved URL.
            if (Guid.TryParse(m_AssetGuid, out Guid id) && id != Guid.Empty)
                SetAsset(id);
            else
                ChangeVideoUrl(m_VideoUrl);
        }

        public void SetAsset(Guid assetGuid)
        {
            // ChangeVideoUrl clears the guid, so the guid has to be written after it.
            ChangeVideoUrl(GetObjectFromAssetGuid<string>(assetGuid));
            m_AssetGuid = assetGuid.ToString();
        }

        public void ChangeVideoUrl(string url)
        {
            m_AssetGuid = "";
            // A null URL is stored as "", which also keeps it from starting playback.
            m_VideoUrl = url ?? "";
            m_VideoPlayer.url = m_VideoUrl;
            // With PlayOnStart on, every change to a non-empty URL calls Play.
            if (m_PlayOnStart && !string.IsNullOrEmpty(m_VideoUrl))
                Play();
        }

        public void ChangePlayOnStart(bool playOnStart) => m_PlayOnStart = playOnStart;

        public void ChangeIsLooping(bool isLooping)
        {
            m_IsLooping = isLooping;
            // This relies on the player that Awake or AfterDeserialization created.
            m_VideoPlayer.isLooping = isLooping;
        }

        public void Play() => m_VideoPlayer.Play();

        public void Pause() => m_VideoPlayer.Pause();

        public void Stop() => m_VideoPlayer.Stop();

        public void ChangeTime(float time) => m_VideoPlayer.time = time;

        private void SetupVideoPlayer()
        {
            m_VideoPlayer = AddOrGetComponent<VideoPlayer>();
            m_VideoPlayer.playOnAwake = false;
            m_VideoPlayer.source = VideoSource.Url;
            m_VideoPlayer.isLooping = m_IsLooping;
            m_VideoPlayer.renderMode = VideoRenderMode.MaterialOverride;
            m_VideoPlayer.targetMaterialRenderer = GetScreenRenderer();
        }
    }
}
