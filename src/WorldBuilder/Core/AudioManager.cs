/*
 * Tracks ManagedAudioSource wrappers so that one check per frame can fire their stopped callbacks.
 * A wrapper registers with the manager in its constructor. Each Update polls every registered
 * wrapper, and a wrapper runs its callbacks once after Play, when its Unity source is neither
 * playing nor paused. Stop checks at once instead of waiting for the next frame. The manager is a
 * singleton found in the scene or created on first access.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WorldBuilder.Core
{
    /// <summary>
    /// Keeps the managed audio sources and tells each, when its sound has stopped by itself or by Stop
    /// (not by Pause), to call its stopped callbacks. Created on first use.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        private static AudioManager s_Instance;

        private readonly List<ManagedAudioSource> m_Sources = new List<ManagedAudioSource>();

        public static AudioManager Instance
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = FindObjectOfType<AudioManager>() ?? new GameObject("AudioManager").AddComponent<AudioManager>();
                return s_Instance;
            }
        }

        public void RegisterSource(ManagedAudioSource source)
        {
            // Null and duplicate registrations are ignored, so each source is polled at most once
            // per frame.
            if (source != null && !m_Sources.Contains(source))
                m_Sources.Add(source);
        }

        public void DeregisterSource(ManagedAudioSource source)
        {
            m_Sources.Remove(source);
        }

        private void Update()
        {
            // The loop iterates a copy, because a callback may register or deregister sources
            // while it runs.
            foreach (ManagedAudioSource source in m_Sources.ToArray())
                source.CheckStopped();
        }
    }

    /// <summary>An audio source whose stop can be listened to (see AudioManager).</summary>
    public class ManagedAudioSource
    {
        private readonly AudioSource m_Source;
        private readonly List<Action> m_OnStoppedCallbacks = new List<Action>();
        private bool m_IsPlaying;
        private bool m_IsPaused;

        public AudioSource Source => m_Source;

        public ManagedAudioSource(AudioManager audioManager, AudioSource source)
        {
            m_Source = source;
            audioManager?.RegisterSource(this);
        }

        public void Play()
        {
            m_Source.Play();
            m_IsPlaying = true;
            m_IsPaused = false;
        }

        public void Pause()
        {
            m_Source.Pause();
            m_IsPaused = true;
        }

        public void Stop()
        {
            m_Source.Stop();
            // Clearing the pause flag lets Stop on a paused source still fire its callbacks.
            m_IsPaused = false;
            CheckStopped();
        }

        public void RegisterOnStoppedCallback(Action onStoppedCallback)
        {
            if (onStoppedCallback != null)
                m_OnStoppedCallbacks.Add(onStoppedCallback);
        }

        internal void CheckStopped()
        {
            // Callbacks fire only for a source started through Play and not paused. A destroyed
            // Unity source compares equal to null and counts as stopped.
            if (!m_IsPlaying || m_IsPaused || (m_Source != null && m_Source.isPlaying))
                return;
            // Clearing the flag before the callbacks makes them fire once per Play, even though
            // Update keeps polling. A callback may call Play again and so re-arm the flag.
            m_IsPlaying = false;
            foreach (Action callback in m_OnStoppedCallbacks.ToArray())
                callback();
        }
    }
}
