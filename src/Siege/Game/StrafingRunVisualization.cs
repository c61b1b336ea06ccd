using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Unity implementation of spell visualization for Siege.
    /// </summary>
    public class StrafingRunVisualization : MonoBehaviour, ISpellVisualizer
    {
        public float targetReticleRadius = 2f;
        List<GameObject> fieldEffects = new List<GameObject>();

        public GameObject fieldEffectPrefab;
        public float fieldEffectDestroyDelay;

        public AudioClip fieldEffectAudioClip;

        Coroutine effectMoveCoroutine;
        Vector3 startPos, endPos;
        float waveDuration;

        ParticleSystem fieldEffectPS;

        public StrafingRunCard strafingRunCard { get; set; }

        public void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            GameObject effect = Instantiate(fieldEffectPrefab, origin.ToVector3(), Quaternion.identity);
            fieldEffectPS = effect.GetComponent<ParticleSystem>();
            // strafingRunStats is used without a null check, so cardStats must be a
            // StrafingRunCardStat.
            StrafingRunCardStat strafingRunStats = cardStats as StrafingRunCardStat;

            // Add half width to normalize between "effect center" and "spell visualization center"
            float halfWidth = strafingRunStats.waveSpeed * strafingRunStats.waveDuration / 1_000L / 1000f / 2f;

            // Reset effect position and rotation based on direction and fixed position
            Vector3 forwardVector = strafingRunCard.moveVector.ToVector3();
            startPos = origin.ToVector3() - (forwardVector * halfWidth);
            endPos = origin.ToVector3() + (forwardVector * halfWidth);
            // waveDuration is in seconds from here on; 1500 ms gives 1.5.
            waveDuration = strafingRunStats.waveDuration / 1000f;

            // Adjust final movement based on speedMultiplier
            if (GameCoordinator.instance != null && GameCoordinator.instance.gameSimulationContext != null
                && GameCoordinator.instance.gameSimulationContext.ruleset != null)
            {
                // A multiplier stored as 2000 means double speed, halving the wave duration.
                float speedMultiplier = GameCoordinator.instance.gameSimulationContext.ruleset.MatchRuleset.GameSpeedMultiplier / 1000f;
                waveDuration /= speedMultiplier;
            }

            // Adjust effect particle timings to match spell visualization
            ParticleDurationModifier[] modifiers = effect.GetComponentsInChildren<ParticleDurationModifier>();
            for (int i = 0; i < modifiers.Length; i++)
            {
                modifiers[i].SetParticleDuration(waveDuration, false);
            }
            ParticleLifetimeModifier[] lifetimeModifiers = effect.GetComponentsInChildren<ParticleLifetimeModifier>();
            for (int i = 0; i < lifetimeModifiers.Length; i++)
            {
                lifetimeModifiers[i].SetParticleLifetime(waveDuration, false);
            }
            ParticleDelayModifier[] delayModifiers = effect.GetComponentsInChildren<ParticleDelayModifier>();
            for (int i = 0; i < delayModifiers.Length; i++)
            {
                delayModifiers[i].SetParticleStartDelay(waveDuration, false);
            }

            // Flag this effect to move, followed by the spell visualization
            fieldEffects.Add(effect);
            // Only one move coroutine runs at a time; a second call stops the earlier one, and
            // that effect is then never destroyed by this component.
            if (effectMoveCoroutine != null)
            {
                StopCoroutine(effectMoveCoroutine);
                effectMoveCoroutine = null;
            }
            effectMoveCoroutine = StartCoroutine(MoveEffect(effect));

            // Play pre-visualization sound from this tower's team
            AudioManager.instance.PlayCardAudio(fieldEffectAudioClip);
        }

        /// <summary>
        /// This uses the shared startPos, endPos and waveDuration fields, so a later
        /// InitializeFieldEffect changes the path of a running move.
        /// </summary>
        IEnumerator MoveEffect(GameObject effect)
        {
            // Rotate airplane to move forward
            effect.transform.position = startPos;
            effect.transform.LookAt(endPos);
            // The prefab needs an Animation component in its children, or the next line throws.
            Animation airplaneAnim = effect.GetComponentInChildren<Animation>();

            // Hide airplane until at battlefield
            airplaneAnim.gameObject.SetActive(false);

            // Fire off jet trail effect
            fieldEffectPS.Play();

            // Move airplane effect from start to end
            float progress = 0f;
            // The loop runs one frame past waveDuration so the final Lerp lands exactly on endPos.
            while (progress <= waveDuration)
            {
                progress += Time.deltaTime;
                float t = Mathf.Clamp01(progress / waveDuration);
                effect.transform.position = Vector3.Lerp(startPos, endPos, t);
                yield return null;
            }

            // Play jet animation as strafing run approaches battlefield
            airplaneAnim.gameObject.SetActive(true);
            // The jet only appears and animates at the end of the path, during the
            // fieldEffectDestroyDelay before the effect is destroyed.
            airplaneAnim.Play();

            fieldEffects.Remove(effect);
            Destroy(effect, fieldEffectDestroyDelay);
        }

        public void InitializeUnitEffect(Unit unit)
        {
        }

        public virtual void RemoveFieldEffectNow()
        {
            // The extra half second lets the delayed destroy of the effect finish before this
            // object goes.
            Destroy(gameObject, fieldEffectDestroyDelay + 0.5f);
        }

        public void RemoveUnitEffectNow(Unit unit)
        {
        }

        public float GetTargetReticleRadius()
        {
            return targetReticleRadius;
        }
    }
}
