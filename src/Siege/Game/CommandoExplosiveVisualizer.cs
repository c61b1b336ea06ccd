using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Plays the fuse, then the explosion, then destroys itself. Both delays are in seconds of
    /// scaled time.
    /// </summary>
    public class CommandoExplosiveVisualizer : MonoBehaviour
    {
        public ParticleSystem fuseEffect;     // played until the explosion
        public ParticleSystem explodeEffect;  // played on top of fuse effect, then both are stopped

        public GameObject[] disableOnExplode;  // these objects are disabled when the object visually explodes, but they might be affected by the blast anyway

        public AudioClip[] audioClipOnExplode;
        public AudioClip audioClipOnStart;
        public AudioSource audioSource;
        private float currentClipLength;
        private float clipStartTime;

        public void ExplodeInSeconds(float delay)
        {
            StartCoroutine(Explode(delay));
        }

        IEnumerator Explode(float explodeDelay)
        {
            // play audio on start
            if (audioClipOnStart != null && audioSource != null)
            {
                var explosionClip = audioClipOnStart;
                currentClipLength = explosionClip.length;
                clipStartTime = Time.realtimeSinceStartup;
                AudioManager.instance.Play3DAudio(audioSource, explosionClip);
            }

            yield return new WaitForSeconds(explodeDelay);

            // Detach explosive visualizer so it won't be killed when its parent object dies.
            transform.parent = null;

            fuseEffect.Stop();
            explodeEffect.Play();

            for (int i = 0; i < disableOnExplode.Length; i++)
            {
                disableOnExplode[i].SetActive(false);
            }

            // play audio on explode
            if (audioClipOnExplode.Length > 0 && audioSource != null)
            {
                AudioClip explosionClip = audioClipOnExplode[Random.Range(0, audioClipOnExplode.Length)];
                currentClipLength = explosionClip.length;
                clipStartTime = Time.realtimeSinceStartup;
                AudioManager.instance.Play3DAudio(audioSource, explosionClip);
            }

            var module = explodeEffect.main;
            // Waits one main duration of the explosion system before destroying. Particles that
            // live longer than that are cut off.
            yield return new WaitForSeconds(module.duration);

            Destroy(gameObject);
        }
    }
}
