/*
 * Holds an audio clip and reports its length as whole minutes and remaining whole seconds, both
 * truncated, with a null clip reading as 0 and 0. For example, 59.9 s gives 0 minutes and 59
 * seconds.
 */
using UnityEngine;

namespace WorldBuilder.UI
{
    public class AudioPreview : AssetPreviewBase
    {
        private AudioClip m_Clip;

        public AudioPreview(AudioClip clip)
        {
            m_Clip = clip;
        }

        public void SetClip(AudioClip clip)
        {
            m_Clip = clip;
        }

        public int GetLengthMinutes()
        {
            if (m_Clip == null)
            {
                return 0;
            }

            return (int)(m_Clip.length / 60);
        }

        public int GetLengthSeconds()
        {
            if (m_Clip == null)
            {
                return 0;
            }

            return (int)(m_Clip.length - ((int)(m_Clip.length / 60)) * 60);
        }
    }
}
