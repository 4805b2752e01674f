using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using WorldBuilder.Core.Gizmos;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components {
    /// <summary>
    /// Component for handling the data for an object that can play audio. Does not handle the actual playing of audio.
    /// </summary>
    public class AudioData : DataComponentBase {

        [JsonProperty("Volume")]
        private float m_Volume = 1.0f;
        [JsonIgnore]
        public float Volume => m_Volume;

        [JsonProperty("Is3DAudio")]
        private bool m_Is3DAudio = true;
        [JsonIgnore]
        public bool Is3DAudio => m_Is3DAudio;

        [JsonProperty("Doppler")]
        private float m_Doppler = 1f;
        [JsonIgnore]
        public float Doppler => m_Doppler;

        [JsonProperty("MaxVolumeDistance")]
        private float m_MaxVolumeDistance = 1f;
        [JsonIgnore]
        public float MaxVolumeDistance => m_MaxVolumeDistance;

        [JsonProperty("AssetGuid")]
        private string m_AssetGuid;
        [JsonIgnore]
        public string AssetGuid => m_AssetGuid;

        [JsonProperty("IsLooping")]
        private bool m_IsLooping;
        [JsonIgnore]
        public bool IsLooping => m_IsLooping;

        [JsonProperty("PlayOnStart")]
        private bool m_PlayOnStart;
        [JsonIgnore]
        public bool PlayOnStart => m_PlayOnStart;

        [JsonProperty("VolumeSignalConnector")]
        private SignalConnector m_VolumeSignalConnector = new SignalConnector(SignalTypes.Float, SignalTypes.Unknown);
        [JsonIgnore]
        public SignalConnector VolumeSignalConnector => m_VolumeSignalConnector;

        [JsonProperty("IsPlayingSignalConnector")]
        private SignalConnector m_IsPlayingSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Boolean);
        [JsonIgnore]
        public bool IsPlaying => m_AudioSource.isPlaying;
        [JsonIgnore]
        public SignalConnector IsPlayingSignalConnector => m_IsPlayingSignalConnector;

        [JsonIgnore]
        private AudioSource m_AudioSource;
        [JsonIgnore]
        private bool m_AudioSourceIsPlayingLastValue;

        [JsonIgnore]
        private ManagedAudioSource m_MangagedAudioSource;

        #region UnityMethods
        /// <summary>
        /// Called when the object is created in the scene.
        /// </summary>
        protected void Awake() {
            // The AudioSource is created here so the Change methods have one before saved data is
            // applied; the gizmo is spawned only when a GizmoSpawner exists.
            m_AudioSource = this.AddOrGetComponent<AudioSource>();
            GizmoSpawner.Instance?.SpawnGizmo(this);
        }

        /// <summary>
        /// Called every frame when this component is enabled.
        /// </summary>
        private void Update() {
            DetectIsPlayingChanges();
        }
        #endregion

        /// <summary>
        /// Called when the world is loaded. Searches for references in dataComponentBase
        /// </summary>
        /// <returns> List of all asset guids found as strings. </returns>
        public override List<string> GetAssetReferences() {
            // An empty or missing guid gives null, not an empty list.
            if (string.IsNullOrEmpty(m_AssetGuid)) {
                return null;
            }
            List<string> result = new List<string>();
            result.Add(m_AssetGuid);
            return result;
        }

        /// <summary>
        /// Works in conjunction with OnDeserialize() found in DataComponentBase.cs /// 
        /// </summary>
        public override void AfterDeserialization() {
            // A stored guid reloads the clip through SetAsset, which also applies volume, looping
            // and play-on-start; otherwise only the AudioSource is ensured.
            if (!string.IsNullOrEmpty(m_AssetGuid)) {
                SetAsset(Guid.Parse(m_AssetGuid));
            } else {
                m_AudioSource = this.AddOrGetComponent<AudioSource>();
            }
            m_IsPlayingSignalConnector.Setup();
            if (m_AudioSource != null) {
                // Seeding the last value with the current state keeps Update from sending a change
                // on the first frame.
                m_AudioSourceIsPlayingLastValue = m_AudioSource.isPlaying;
            } else {
                m_AudioSourceIsPlayingLastValue = false;
            }
            m_VolumeSignalConnector.Setup();
            // Removing before adding keeps a single ChangeVolume subscription when this runs more
            // than once.
            m_VolumeSignalConnector.IncomingFloatActions -= ChangeVolume;
            m_VolumeSignalConnector.IncomingFloatActions += ChangeVolume;
            // Pushes the loaded 3D, doppler and distance values onto the AudioSource.
            ChangeIs3DAudio(m_Is3DAudio);
            ChangeDoppler(m_Doppler);
            ChangeMaxVolumeDistance(m_MaxVolumeDistance);
        }

        #region ButtonActions

        /// <summary>
        /// Plays the audio.
        /// </summary>
        public void Play() {
            // Once RegisterOnStoppedCallback has created a managed source, playback goes through
            // it; otherwise straight to the AudioSource, if there is one.
            if (m_MangagedAudioSource != null) {
                m_MangagedAudioSource.Play();
            } else {
                m_AudioSource?.Play();
            }
        }

        /// <summary>
        /// Stops the audio.
        /// </summary>
        public void Stop() {
            if (m_MangagedAudioSource != null) {
                m_MangagedAudioSource.Stop();
            } else {
                m_AudioSource?.Stop();
            }
        }

        /// <summary>
        /// Pauses the audio.
        /// </summary>
        public void Pause() {
            if (m_MangagedAudioSource != null) {
                m_MangagedAudioSource.Pause();
            } else {
                m_AudioSource?.Pause();
            }
        }
        #endregion

        /// <summary>
        /// Sets our audiosource's audio clip, brings us up to date with our data.
        /// </summary>
        /// <param name="id"> New audio clip's guid to be set. </param>
        public void SetAsset(Guid id) {
            // The guid is stored even when no clip is found for it; the clip is then null.
            m_AssetGuid = id.ToString();
            AudioClip audioClip = this.GetObjectFromAssetGuid<AudioClip>(m_AssetGuid);
            m_AudioSource = this.AddOrGetComponent<AudioSource>();
            m_AudioSource.clip = audioClip;
            m_AudioSource.volume = m_Volume;
            m_AudioSource.loop = m_IsLooping;
            // Play-on-start takes effect every time the asset is set, including after loading.
            if (m_PlayOnStart) {
                m_AudioSource.Play();
            }
        }

        /// <summary>
        /// Sets whether this audio clip should play when object is instantiated or not.
        /// </summary>
        /// <param name="value"> New value to be set. </param>
        public void ChangePlayOnStart(bool value) {
            m_PlayOnStart = value;
            // Turning it on also starts playback now; turning it off does not stop it.
            if (m_PlayOnStart) {
                Play();
            }
        }

        /// <summary>
        /// Sets whether this audio asset should loop when playing or not.
        /// </summary>
        /// <param name="value"> New value to be set. </param>
        public void ChangeIsLooping(bool value) {
            m_IsLooping = value;
            m_AudioSource.loop = m_IsLooping;
        }

        /// <summary>
        /// Changes whether this audio is 3D and our audiosource's spatiality is at 1(3D) or always at 0(2d).
        /// </summary>
        /// <param name="value"> New value to be set. </param>
        public void ChangeIs3DAudio(bool value) {
            m_Is3DAudio = value;
            // spatialBlend 1 is fully 3D, 0 is fully 2D.
            m_AudioSource.spatialBlend = m_Is3DAudio ? 1 : 0;
        }

        /// <summary>
        /// Sets this asset's doppler level.
        /// </summary>
        /// <param name="value"> New value to be set. </param>
        public void ChangeDoppler(float value) {
            m_Doppler = value;
            m_AudioSource.dopplerLevel = m_Doppler;
        }

        /// <summary>
        /// Sets the asset's max volume distance, so how far it needs to travel away in 3d space before it affects the ability to hear the audio.
        /// </summary>
        /// <param name="value"> New distance to be set. </param>
        public void ChangeMaxVolumeDistance(float value) {
            m_MaxVolumeDistance = value;
            // Stored as the AudioSource's minDistance, within which the volume stays at full.
            m_AudioSource.minDistance = m_MaxVolumeDistance;
        }

        /// <summary>
        /// Called by action to facilitate logic.
        /// </summary>
        /// <param name="oldValue"> Old value as float </param>
        /// <param name="newValue"> New value as float </param>
        private void ChangeVolume(float oldValue, float newValue) {
            ChangeVolume(newValue);
        }

        /// <summary>
        /// Changes this asset's audiosource's volume.
        /// </summary>
        /// <param name="value"> New value to be set. </param>
        public void ChangeVolume(float value) {
            m_Volume = value;
            m_AudioSource.volume = m_Volume;
        }

        /// <summary>
        /// Changes the time of the audio clip.
        /// </summary>
        /// <param name="value"></param>
        public void ChangeTime(float value) {
            if (IsPlaying) {
                // The issue here is that Unity won't change the time position while the clip is not playing.
                // For example, if the audio isn't playing then it can't be resumed using the pause button.
                m_AudioSource.time = value;
            } else {
                // Turn on the audio source, update it's time position, then turn everything back off.
                m_AudioSource.Play();
                m_AudioSource.time = value;
                m_AudioSource.Pause();
            }
        }

        /// <summary>
        /// Detects when the audio clip stops playing, or plays again. Informs our signals if so.
        /// </summary>
        private void DetectIsPlayingChanges() {
            if (m_AudioSource == null) {
                return;
            }
            // Sends only on a change, so the connector gets one value per start or stop, not one
            // per frame.
            if (m_AudioSource.isPlaying != m_AudioSourceIsPlayingLastValue) {
                m_AudioSourceIsPlayingLastValue = m_AudioSource.isPlaying;
                m_IsPlayingSignalConnector.SetBool(m_AudioSource.isPlaying, true);
            }
        }

        /// <summary>
        /// Registers a callback to be called when the audio source is stopped.
        /// Useful for timeline clips that have finished playback.
        /// </summary>
        /// <param name="onStoppedCallback"></param>
        public void RegisterOnStoppedCallback(Action onStoppedCallback) {
            // The managed source is created on the first registration and reused for later
            // callbacks.
            if(m_MangagedAudioSource == null) {
                m_MangagedAudioSource = new ManagedAudioSource(AudioManager.Instance, m_AudioSource);
            }
            m_MangagedAudioSource.RegisterOnStoppedCallback(onStoppedCallback);
        }

        public override void OnInspectorClosed() {
            // With the managed source gone, Play, Stop and Pause go straight to the AudioSource
            // again.
            DeregisterManagedAudioSource();
        }

        private void DeregisterManagedAudioSource() {
            if(m_MangagedAudioSource == null) { 
                return; 
            }
            AudioManager.Instance?.DeregisterSource(m_MangagedAudioSource);
            m_MangagedAudioSource = null;
        }
    }
}
