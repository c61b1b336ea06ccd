using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The one audio player that outlives scene loads: UI sounds by name, card sounds, sounds on a
    /// unit's own 3D source, and the music track. Scenes add their named UI clips through
    /// AddClipsToAudioManager; the dictionary is rebuilt after a scene unloads so clips of
    /// unloaded scenes drop out.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager instance;

        public AudioSource uiSource;
        public AudioSource cardSource;
        public AudioSource musicSource;

        public AudioIndex[] clips;
        public AudioClip menuMusic;
        public AudioClip inGameMusic;
        public AudioClip[] victoryCheers;
        public float victoryCheerVolume = 1f;
        public float musicVolume = 0.6f;
        public float musicFadeDuration = 0.5f;

        private Dictionary<string, AudioIndex> audioDictionary = new Dictionary<string, AudioIndex>();
        private Coroutine musicFadeCoroutine;
        private List<AudioSource> pausedSources = new List<AudioSource>();

        private bool isPaused;

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);

            if (uiSource == null)
            {
                uiSource = gameObject.AddComponent<AudioSource>();
            }
            if (cardSource == null)
            {
                cardSource = gameObject.AddComponent<AudioSource>();
            }
            if (musicSource == null)
            {
                musicSource = gameObject.AddComponent<AudioSource>();
                musicSource.loop = true;
            }

            RebuildAudioDictionary();
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public void AddClipsToDictionary(AudioIndex[] newClips)
        {
            if (newClips == null)
            {
                return;
            }

            for (int i = 0; i < newClips.Length; i++)
            {
                AudioIndex entry = newClips[i];
                if (entry == null || string.IsNullOrEmpty(entry.name) || entry.clip == null)
                {
                    continue;
                }

                // A later entry with the same name replaces the earlier one, so a scene can
                // override a default sound.
                audioDictionary[entry.name] = entry;
            }
        }

        /// <summary>
        /// Starts again from this manager's own clips and adds those of every AddClipsToAudioManager
        /// still loaded.
        /// </summary>
        public void RebuildAudioDictionary()
        {
            audioDictionary.Clear();
            AddClipsToDictionary(clips);

            AddClipsToAudioManager[] sceneClips = FindObjectsOfType<AddClipsToAudioManager>();
            if (sceneClips != null)
            {
                for (int i = 0; i < sceneClips.Length; i++)
                {
                    AddClipsToDictionary(sceneClips[i].clips);
                }
            }
        }

        public void PlayUISound(string clipName, float volume = 1f)
        {
            if (string.IsNullOrEmpty(clipName))
            {
                return;
            }

            AudioIndex entry;
            if (!audioDictionary.TryGetValue(clipName, out entry))
            {
                Debug.LogWarning("AudioManager: no UI sound named " + clipName);
                return;
            }

            uiSource.PlayOneShot(entry.clip, entry.volume * volume);
        }

        public void PlayCardAudio(AudioClip clip)
        {
            if (clip == null || isPaused)
            {
                return;
            }

            cardSource.PlayOneShot(clip);
        }

        /// <summary>
        /// Plays on the caller's source so the sound sits at the unit in the world; a missing
        /// source or clip plays nothing.
        /// </summary>
        public void Play3DAudio(AudioSource source, AudioClip clip)
        {
            if (source == null || clip == null || isPaused)
            {
                return;
            }

            source.PlayOneShot(clip);
        }

        public void PlayVictoryCheer()
        {
            if (victoryCheers == null || victoryCheers.Length == 0)
            {
                return;
            }

            uiSource.PlayOneShot(victoryCheers[Random.Range(0, victoryCheers.Length)], victoryCheerVolume);
        }

        /// <summary>
        /// Fades the current track out and the new one in; asking for the track already playing
        /// leaves it running.
        /// </summary>
        public void PlayNewMusic(AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }

            if (musicSource.clip == clip && musicSource.isPlaying)
            {
                return;
            }

            if (musicFadeCoroutine != null)
            {
                StopCoroutine(musicFadeCoroutine);
            }
            musicFadeCoroutine = StartCoroutine(SwitchMusic(clip));
        }

        private IEnumerator SwitchMusic(AudioClip clip)
        {
            float startVolume = musicSource.volume;
            float progress = 0f;
            if (musicSource.isPlaying)
            {
                // Unscaled time, so a paused or sped-up replay does not stall or rush the fade.
                while (progress < musicFadeDuration)
                {
                    progress += Time.unscaledDeltaTime;
                    musicSource.volume = Mathf.Lerp(startVolume, 0f, progress / musicFadeDuration);
                    yield return null;
                }
                musicSource.Stop();
            }

            musicSource.clip = clip;
            musicSource.loop = true;
            musicSource.volume = 0f;
            musicSource.Play();

            progress = 0f;
            while (progress < musicFadeDuration)
            {
                progress += Time.unscaledDeltaTime;
                musicSource.volume = Mathf.Lerp(0f, musicVolume, progress / musicFadeDuration);
                yield return null;
            }
            musicSource.volume = musicVolume;
            musicFadeCoroutine = null;
        }

        /// <summary>
        /// Pauses every world, card and music sound (replay pause) and resumes the same ones later;
        /// UI sounds keep playing so the controls still click.
        /// </summary>
        public void PauseAudio(bool pause)
        {
            if (isPaused == pause)
            {
                return;
            }

            isPaused = pause;
            if (pause)
            {
                pausedSources.Clear();
                AudioSource[] sources = FindObjectsOfType<AudioSource>();
                for (int i = 0; i < sources.Length; i++)
                {
                    if (sources[i] != uiSource && sources[i].isPlaying)
                    {
                        sources[i].Pause();
                        pausedSources.Add(sources[i]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < pausedSources.Count; i++)
                {
                    if (pausedSources[i] != null)
                    {
                        pausedSources[i].UnPause();
                    }
                }
                pausedSources.Clear();
            }
        }
    }
}
