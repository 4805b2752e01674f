/*
 * Stores which audio asset a location loops and at what volume. The component applies that data to
 * an AudioSource on its own object, adding one if there is none.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.Core
{
    /// <summary>The audio asset a location plays in a loop (saved in the location data).</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AmbientAudioData
    {
        [JsonProperty("AssetGuid")] public string AssetGuidString = Guid.Empty.ToString();
        [JsonProperty("Volume")] public float Volume = 1f;
    }

    /// <summary>Plays the location's ambient audio in the location scene.</summary>
    public class AmbientAudioComponent : MonoBehaviour
    {
        public void ApplyLocationAmbientAudioData(AmbientAudioData ambientAudioData)
        {
            AudioSource source = GetComponent<AudioSource>();
            if (source == null)
                source = gameObject.AddComponent<AudioSource>();

            // Stopping and clearing first means null data, an unparsable GUID or Guid.Empty leaves
            // the location silent instead of replaying the previous clip.
            source.Stop();
            source.clip = null;
            if (ambientAudioData == null || !Guid.TryParse(ambientAudioData.AssetGuidString, out Guid id) || id == Guid.Empty)
                return;

            // If the database, the asset or the clip is missing, the clip stays null, yet the
            // source is still set to loop and Play is called.
            source.clip = AssetDatabase.Instance?.Search(id)?.GetObject() as AudioClip;
            source.volume = ambientAudioData.Volume;
            source.loop = true;
            source.Play();
        }
    }
}
