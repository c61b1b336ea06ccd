// Stand-in for the Unity engine (UnityEngine): state only, nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip lasts 1 second in this stub; Unity's length is the clip's real duration.
        /// </summary>
        internal AudioClip()
        {
            length = 1f;
        }

        public float length { get; internal set; }
    }

    // Plays in game time: isPlaying holds for the clip's length (times pitch) unless it loops.
    public class AudioSource : Behaviour
    {
        private bool m_Playing;
        private bool m_Paused;
        private float m_StartTime;
        private float m_PausedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float spread { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public UnityEngine.Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        private float Length
        {
            get
            {
                float p = pitch == 0f ? 1f : System.Math.Abs(pitch);
                return clip == null ? 0f : clip.length / p;
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused || clip == null || !isActiveAndEnabled)
                {
                    return false;
                }
                float t = Time.time - m_StartTime;
                return t >= 0f && (loop || t < Length);
            }
        }

        public void Play()
        {
            Play(0f);
        }

        private void Play(float delay)
        {
            m_Playing = true;
            m_Paused = false;
            m_StartTime = Time.time + delay;
        }

        public void PlayDelayed(float delay)
        {
            Play(delay);
        }

        /// <summary>
        /// Both PlayOneShot overloads are empty here: nothing starts and isPlaying is untouched,
        /// whereas Unity plays the clip once through this source.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
        }

        public void Pause()
        {
            if (m_Playing && !m_Paused)
            {
                m_Paused = true;
                m_PausedAt = Time.time;
            }
        }

        public void UnPause()
        {
            if (m_Paused)
            {
                m_StartTime += Time.time - m_PausedAt;
                m_Paused = false;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup()
        {
        }
    }
}
