using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Unity implementation of spell visualization for Siege.
    /// </summary>
    public class PropagandaVisualization : MonoBehaviour, ISpellVisualizer
    {
        public float targetReticleRadius = 2f;
        List<GameObject> fieldEffects = new List<GameObject>();

        public GameObject fieldEffectPrefab;
        public Material[] fieldEffectMaterials;

        public float fieldEffectDestroyDelay;

        public AudioClip fieldEffectAudioClip;

        Coroutine effectMoveCoroutine;
        Vector3 startPos, endPos;
        float moveDuration;

        ParticleSystem fieldEffectPS;

        public PropagandaCard propagandaCard { get; set; }

        public void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            GameObject effect = Instantiate(fieldEffectPrefab, origin.ToVector3(), Quaternion.identity);
            fieldEffectPS = effect.GetComponent<ParticleSystem>();
            // propagandaStats is used without a null check, so cardStats must be a
            // PropagandaCardStat.
            PropagandaCardStat propagandaStats = cardStats as PropagandaCardStat;

            // Add half width to normalize between "effect center" and "spell visualization center"
            float halfWidth = propagandaStats.moveSpeed * propagandaStats.moveDuration / 1_000L / 1000f / 2f;

            // Reset effect position and rotation based on direction and fixed position
            Vector3 forwardVector = propagandaCard.moveVector.ToVector3();
            startPos = origin.ToVector3() - (forwardVector * halfWidth);
            endPos = origin.ToVector3() + (forwardVector * halfWidth);
            // moveDuration is in seconds from here on; 2000 ms gives 2.
            moveDuration = propagandaStats.moveDuration / 1000f;

            // Adjust final movement based on speedMultiplier
            if (GameCoordinator.instance != null && GameCoordinator.instance.gameSimulationContext != null
                && GameCoordinator.instance.gameSimulationContext.ruleset != null)
            {
                // A multiplier stored as 1500 means 1.5x speed, so a 2 s flight shrinks to about
                // 1.33 s.
                float speedMultiplier = GameCoordinator.instance.gameSimulationContext.ruleset.MatchRuleset.GameSpeedMultiplier / 1000f;
                moveDuration /= speedMultiplier;
            }

            // Adjust effect particle timings to match spell visualization
            ParticleDurationModifier[] modifiers = effect.GetComponentsInChildren<ParticleDurationModifier>();
            for (int i = 0; i < modifiers.Length; i++)
            {
                modifiers[i].SetParticleDuration(moveDuration, false);
            }
            ParticleLifetimeModifier[] lifetimeModifiers = effect.GetComponentsInChildren<ParticleLifetimeModifier>();
            for (int i = 0; i < lifetimeModifiers.Length; i++)
            {
                lifetimeModifiers[i].SetParticleLifetime(moveDuration, false);
            }
            ParticleDelayModifier[] delayModifiers = effect.GetComponentsInChildren<ParticleDelayModifier>();
            for (int i = 0; i < delayModifiers.Length; i++)
            {
                delayModifiers[i].SetParticleStartDelay(moveDuration, false);
            }

            // Update particle colors to match player team
            ParticleSystemRenderer[] ps = effect.GetComponentsInChildren<ParticleSystemRenderer>();
            foreach (ParticleSystemRenderer p in ps)
            {
                // playerId indexes the material array directly, so there must be one material per
                // player id.
                p.sharedMaterial = fieldEffectMaterials[propagandaStats.playerId];
            }

            // Flag this effect to move, followed by the spell visualization
            fieldEffects.Add(effect);
            // Only one move coroutine runs at a time; a second call stops the earlier one and
            // destroys the effect it was moving.
            if (effectMoveCoroutine != null)
            {
                StopCoroutine(effectMoveCoroutine);
                effectMoveCoroutine = null;
                for (int i = fieldEffects.Count - 1; i >= 0; i--)
                {
                    if (fieldEffects[i] != effect)
                    {
                        Destroy(fieldEffects[i], fieldEffectDestroyDelay);
                        fieldEffects.RemoveAt(i);
                    }
                }
            }
            effectMoveCoroutine = StartCoroutine(MoveEffect(effect));

            // Play pre-visualization sound from this tower's team
            AudioManager.instance.PlayCardAudio(fieldEffectAudioClip);
        }

        /// <summary>
        /// This uses the shared startPos, endPos and moveDuration fields rather than its own
        /// copies, so a later InitializeFieldEffect changes the path of a running move.
        /// </summary>
        IEnumerator MoveEffect(GameObject effect)
        {
            // Rotate airplane to move forward
            effect.transform.position = startPos;
            effect.transform.LookAt(endPos);

            // Fire off airplane animation and trail effect
            Animation airplaneAnim = effect.GetComponentInChildren<Animation>();
            // The prefab needs an Animation component in its children, or this line throws.
            airplaneAnim.Play();
            fieldEffectPS.Play();

            // Move airplane effect from start to end
            float progress = 0f;
            // The loop runs one frame past moveDuration so the final Lerp lands exactly on endPos
            // with t clamped to 1.
            while (progress <= moveDuration)
            {
                progress += Time.deltaTime;
                float t = Mathf.Clamp01(progress / moveDuration);
                effect.transform.position = Vector3.Lerp(startPos, endPos, t);
                yield return null;
            }

            fieldEffects.Remove(effect);
            Destroy(effect, fieldEffectDestroyDelay);
        }

        public void InitializeUnitEffect(Unit unit)
        {
        }

        public virtual void RemoveFieldEffectNow()
        {
            // The extra half second lets the delayed destroy of the effect play out before this
            // object goes.
            Destroy(gameObject, fieldEffectDestroyDelay + 0.5f);
        }

        public void RemoveUnitEffectNow(Unit unit)
        {
        }

        void OnDestroy()
        {
            for (int i = 0; i < fieldEffects.Count; i++)
            {
                if (fieldEffects[i] != null)
                {
                    Destroy(fieldEffects[i]);
                }
            }
            fieldEffects.Clear();
        }

        public float GetTargetReticleRadius()
        {
            return targetReticleRadius;
        }
    }
}
