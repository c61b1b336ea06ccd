/*
 * Shows an area spell as one optional scaled field effect at the origin plus one effect attached
 * to each affected unit. The visualizer stays alive until its field effect and every unit effect
 * have been removed. Each removal method calls DestroyIfNoEffectsRemain, which destroys this
 * GameObject once both are gone, so the two kinds of effect can be removed in any order.
 * Subclasses can override each step.
 */
using System.Collections.Generic;
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Unity implementation of spell visualization for Siege.
    /// </summary>
    public class RadiusSpellVisualization : MonoBehaviour, ISpellVisualizer
    {
        public float fieldEffectBaseRadius = 1f;
        public float unitEffectBaseRadius = 0.75f;
        public float unitEffectMaxScale = 2.5f;
        public float targetReticleRadius = 2f;
        /// <summary>
        /// Holds one effect per unit. Because InitializeUnitEffect uses Dictionary.Add, a unit
        /// cannot be registered again until it has been removed; a second Add for the same unit
        /// throws.
        /// </summary>
        protected Dictionary<Unit, GameObject> unitEffects = new Dictionary<Unit, GameObject>();

        public GameObject fieldEffectPrefab;
        public float fieldEffectDestroyDelay;
        public GameObject unitEffectPrefab;

        public AudioClip fieldEffectAudioClip;

        protected GameObject fieldEffect;
        protected DecalSpawner decalSpawner;

        public virtual void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            RadiusSpellCardStat radiusSpellCardStat = cardStats as RadiusSpellCardStat;
            if (fieldEffectPrefab != null)
            {
                fieldEffect = Instantiate(fieldEffectPrefab, origin.ToVector3(), Quaternion.identity);
                // The radius is divided by 1000 and then by the prefab's base radius. For example,
                // spellRadius 3000 with base 1 gives scale 3, and with base 1.5 gives scale 2.
                float effectScale = radiusSpellCardStat.spellRadius / 1000f / fieldEffectBaseRadius;
                fieldEffect.transform.localScale = Vector3.one * effectScale;
                if(cardStats.playerIndex == 1)
                {
                    fieldEffect.transform.Rotate(new Vector3(0f, 180f, 0f));
                }
            }

            // The decal is optional. It spawns only if this GameObject has a DecalSpawner, and the
            // audio plays in either case.
            decalSpawner = GetComponent<DecalSpawner>();
            if (decalSpawner != null)
            {
                decalSpawner.SpawnDecal(origin.ToVector3());
            }
            AudioManager.instance.PlayCardAudio(fieldEffectAudioClip);
        }

        public virtual void InitializeUnitEffect(Unit unit)
        {
            if (unitEffectPrefab == null)
            {
                return;
            }
            // Only visualizers that implement IUnityUnitVisualizer get an effect. For other units
            // nothing is added, so the later removal finds no entry.
            IUnityUnitVisualizer ourUnit = unit.unitVisualizer as IUnityUnitVisualizer;
            if(ourUnit != null)
            {
                var effect = Instantiate(unitEffectPrefab, ourUnit.transform.position, ourUnit.transform.rotation);
                // The scale follows unit size but is capped. unitRadius 1.5 with base 0.75 gives
                // 2, while unitRadius 3 would give 4 and is cut to 2.5.
                float effectScale = Mathf.Min(ourUnit.unitRadius / unitEffectBaseRadius, unitEffectMaxScale);
                effect.transform.localScale = Vector3.one * effectScale;
                // After reparenting, the local position is zeroed so the effect sits exactly on
                // the unit's attach point and follows the unit.
                effect.transform.parent = ourUnit.effectParentTransform;
                effect.transform.localPosition = Vector3.zero;
                unitEffects.Add(unit, effect);
            }
        }

        public virtual void RemoveFieldEffectNow()
        {
            if (fieldEffect != null)
            {
                Destroy(fieldEffect, fieldEffectDestroyDelay);
                fieldEffect = null;
            }

            DestroyIfNoEffectsRemain();
        }

        public virtual void RemoveUnitEffectNow(Unit unit)
        {
            if (unitEffects.TryGetValue(unit, out GameObject effect))
            {
                if (effect != null)
                {
                    ParticleSystem particleSystem = effect.GetComponent<ParticleSystem>();
                    if (particleSystem != null)
                    {
                        particleSystem.Stop();
                        var main = particleSystem.main;
                        // The system is stopped first and destroyed after its main duration, so
                        // existing particles can play out instead of vanishing.
                        Destroy(effect, main.duration);
                    }
                    else
                    {
                        Destroy(effect);
                    }
                }
            }
            // The unit is removed from the dictionary even when no entry exists. Remove then just
            // returns false, so the emptiness check below still runs.
            unitEffects.Remove(unit);

            DestroyIfNoEffectsRemain();
        }

        public virtual void DestroyIfNoEffectsRemain()
        {
            // If fieldEffectPrefab was null, fieldEffect never gets set. In that case the object
            // is destroyed as soon as the last unit effect is removed.
            if (fieldEffect == null && unitEffects.Count == 0)
            {
                Destroy(gameObject);
            }
        }

        public float GetTargetReticleRadius()
        {
            return targetReticleRadius;
        }
    }
}
