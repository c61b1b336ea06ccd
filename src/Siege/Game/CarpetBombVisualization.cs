/*
 * Shows a carpet-bomb strike as a field effect that is spawned at the spell origin and then slides
 * across the field every frame. InitializeFieldEffect must run first, because Update does nothing
 * until it has stored the effect's transform and the card stats. While the effect exists, Update
 * moves it along the stat's move vector and shakes the cameras at a fixed interval.
 * RemoveFieldEffectNow stops the particles, destroys the effect after a delay and then destroys
 * this visualizer.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Unity implementation of spell visualization for Siege.
    /// </summary>
    public class CarpetBombVisualization : MonoBehaviour, ISpellVisualizer
    {
        public float targetReticleRadius = 2f;
        public float baseEffectWidth = 8f;

        public GameObject fieldEffectPrefab;
        public float fieldEffectDestroyDelay;
        public AudioSource fieldEffectAudioSource;
        public AudioClip fieldEffectAudioClip;
        /// <summary>
        /// x is used three times: as the audio start delay, as the shake interval, and as the first
        /// argument to ShakeCameras. y and z are passed to ShakeCameras unchanged.
        /// </summary>
        public Vector3 rollingCameraShake;

        GameObject fieldEffect;
        CarpetBombCardStat carpetBombStats;
        Transform fieldEffectTransform;
        ParticleSystem fieldEffectParticles;
        float rollingShakeCooldown;

        public void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            // Kept so that Update can read moveVector and moveSpeed every frame.
            carpetBombStats = cardStats as CarpetBombCardStat;
            fieldEffect = Instantiate(fieldEffectPrefab, origin.ToVector3(), Quaternion.identity);
            fieldEffectTransform = fieldEffect.transform;
            // The audio source is parented to the effect so that the sound travels with it.
            fieldEffectAudioSource.transform.parent = fieldEffectTransform;
            fieldEffectAudioSource.clip = fieldEffectAudioClip;
            fieldEffectAudioSource.PlayDelayed(rollingCameraShake.x);
            // For player index 1 the effect is turned 180 degrees about Y, so it faces the other
            // way.
            if (cardStats.playerIndex == 1)
            {
                fieldEffectTransform.Rotate(new Vector3(0f, 180f, 0f));
            }
            fieldEffectParticles = fieldEffect.GetComponent<ParticleSystem>();
            // The first shake comes after the same delay as the audio. For x = 0.5 the audio
            // starts at 0.5 s and shakes follow at 0.5 s, 1.0 s and so on.
            rollingShakeCooldown = rollingCameraShake.x;
        }

        public void InitializeUnitEffect(Unit unit)
        {
        }

        public void RemoveFieldEffectNow()
        {
            if (fieldEffect != null)
            {
                //Destroy ParticleSystem
                fieldEffectParticles.Stop();
                // The audio source is detached first because Destroy also destroys children, so
                // the source would otherwise be removed along with the effect.
                fieldEffectAudioSource.transform.parent = null;
                Destroy(fieldEffect, fieldEffectDestroyDelay);
                fieldEffect = null;
            }

            DestroyIfNoEffectsRemain();
        }

        public void RemoveUnitEffectNow(Unit unit)
        {
            DestroyIfNoEffectsRemain();
        }

        /// <summary>
        /// Only the field effect counts here, because unit effects are never tracked. A call to
        /// RemoveUnitEffectNow therefore destroys this object as soon as the field effect is gone.
        /// </summary>
        public void DestroyIfNoEffectsRemain()
        {
            if (fieldEffect == null)
            {
                Destroy(gameObject);
            }
        }
        public void Update()
        {
            if (fieldEffectTransform != null)
            {
                rollingShakeCooldown -= Time.deltaTime;
                if (rollingShakeCooldown <= 0f)
                {
                    SiegeCameraControl.ShakeCameras(rollingCameraShake.x, rollingCameraShake.y, rollingCameraShake.z);
                    rollingShakeCooldown = rollingCameraShake.x;
                }
                // Speed in units per second times deltaTime gives the step for this frame, so the
                // distance covered does not depend on frame rate.
                Vector3 offset = (carpetBombStats.moveVector * carpetBombStats.moveSpeed).ToVector3() * Time.deltaTime;
                fieldEffectTransform.position += offset;
            }
            //cancel all coroutines when game ends
            if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.gameplayUI != null && !GameMaster.instance.pmc.gameplayUI.inGameDisabler.activeInHierarchy)
            {
                StopAllCoroutines();
                RemoveFieldEffectNow();
            }
        }

        public float GetTargetReticleRadius()
        {
            return targetReticleRadius;
        }
    }
}
