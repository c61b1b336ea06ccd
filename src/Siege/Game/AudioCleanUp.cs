using UnityEngine;
using UnityEngine.Audio;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Owns a visual's looping sounds (engines, machine guns, flame streams): it makes the looping
    /// source, and stops it and any extra sources when the object is disabled or destroyed, so no
    /// loop outlives its unit. Objects whose one-shot sound must finish after they go away set
    /// shouldIgnoreDestruction.
    /// </summary>
    public class AudioCleanUp : MonoBehaviour
    {
        public AudioSource loopingSource;
        public AudioMixerGroup loopingOutput;
        public AudioSource[] extraSources;
        public bool shouldIgnoreDestruction;

        private void Awake()
        {
            if (loopingSource == null)
            {
                AudioSource template = GetComponent<AudioSource>();
                loopingSource = gameObject.AddComponent<AudioSource>();
                loopingSource.loop = true;
                loopingSource.playOnAwake = false;
                if (template != null)
                {
                    loopingSource.volume = template.volume;
                    loopingSource.spatialBlend = template.spatialBlend;
                    loopingSource.minDistance = template.minDistance;
                    loopingSource.maxDistance = template.maxDistance;
                    loopingSource.spread = template.spread;
                    loopingSource.dopplerLevel = template.dopplerLevel;
                }
            }

            if (loopingOutput != null)
            {
                loopingSource.outputAudioMixerGroup = loopingOutput;
            }
        }

        private void OnDisable()
        {
            if (!shouldIgnoreDestruction)
            {
                StopAll();
            }
        }

        private void OnDestroy()
        {
            StopAll();
        }

        private void StopAll()
        {
            if (loopingSource != null)
            {
                loopingSource.Stop();
            }

            if (extraSources != null)
            {
                for (int i = 0; i < extraSources.Length; i++)
                {
                    if (extraSources[i] != null)
                    {
                        extraSources[i].Stop();
                    }
                }
            }
        }
    }
}
