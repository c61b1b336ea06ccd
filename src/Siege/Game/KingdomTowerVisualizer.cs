/*
 * Drives a tower's visuals and audio. Initialize reads the team material index for the player to
 * pick the red or blue effect, the flash color and the team-colored meshes, and it caches the LOD
 * levels. DisplayDamage maps the share of health lost onto those LOD levels, which serve as damage
 * stages, and swaps damage particles and sounds when the stage changes; DisplayDeath plays the
 * destruction sequence once. SetupAttackEffects creates one particle emitter per attack offset;
 * DisplayAttack starts them, and Update keeps them aimed or stops them. Initialize must run before
 * DisplayDamage or DisplayDeath, and SetupAttackEffects must run before DisplayAttack.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class KingdomTowerVisualizer : MonoBehaviour
    {
        public Transform projectileLaunchTransform;
        public Transform projectileTargetTransform;

        public GameObject redTowerEffect;
        public GameObject blueTowerEffect;

        public ParticleSystem[] damageEffectPrefabs;
        public ParticleSystem destructionEffectPrefab;

        public Animation anim;

        public ParticleSystem[] playOnDestroy;
        public GameObject[] disableOnDestroy;

        public Rigidbody[] physicsObjects;
        public Transform explosionCenter;
        public float explosionForce;
        public float explosionRadius;

        public MeshRenderer[] flashMeshes;
        public float animSpeed = 0.3f;

        public ParticleSystem attackEffectPrefab;
        public ParticleSystem[] attackEffects { get; private set; }
        public AudioSource audioSource;
        public AudioClip[] attackClips;
        public AudioClip[] damageClips;
        public AudioClip deathClip;
        public Vector2 attackAudioPitchRange;
        /// <summary>
        /// Starts empty so the length checks in DisplayAttack, Update and StopAttackEffects skip
        /// audio unless SetupAttackEffects created one looping source per emitter.
        /// </summary>
        AudioSource[] attackAudioSources = new AudioSource[0];
        int playerIndex;
        Color flashColor;

        /// <summary>
        /// Makes DisplayDeath run its sequence only once, however often it is called.
        /// </summary>
        bool hasDied;

        /// <summary>
        /// Set by SetupAttackEffects; Update reads its attack targets, position and range.
        /// </summary>
        Unit parentUnit;

        public void Initialize(int playerIndex)
        {
            this.playerIndex = playerIndex;

            if (redTowerEffect != null)
            {
                // Material index 0 turns the red effect on and index 1 turns the blue one on; any
                // other index leaves both off.
                redTowerEffect.SetActive(GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0);
            }

            if (blueTowerEffect)
            {
                blueTowerEffect.SetActive(GameCoordinator.instance.teamMaterialIndex[playerIndex] == 1);
            }

            // Material index 0 picks the first color entry and any other index picks the second,
            // so the color arrays need two entries.
            int index = GameCoordinator.instance.teamMaterialIndex[playerIndex] == 0 ? 0 : 1;
            // The flash color comes from whichever factory component is present, and falls back to
            // black, which is also the value ResetFlashColor restores.
            UnitVisualizerFactory visFactory = GameCoordinator.instance.unitVisualizerFactory.GetComponent<UnitVisualizerFactory>();
            if (visFactory != null)
            {
                flashColor = visFactory.towerFlashColor[index];
            }
            else
            {
                ResourceLoadingUnitVisualizerFactory rluvFactory = GameCoordinator.instance.unitVisualizerFactory.GetComponent<ResourceLoadingUnitVisualizerFactory>();
                if (rluvFactory != null)
                {
                    flashColor = rluvFactory.damageColor[index];
                }
                else
                {
                    flashColor = Color.black;
                }
            }

            KingdomTeamColorMesh[] teamColor = GetComponentsInChildren<KingdomTeamColorMesh>();
            for (int i = 0; i < teamColor.Length; i++)
            {
                teamColor[i].SetTeamColor(playerIndex);
            }

            // The LOD group is optional. When it is present, its levels are cached for
            // DisplayDamage and DisplayDeath, and the tower is pinned to level 0 with the damage
            // stage reset to match.
            if (lodGroup != null)
            {
                lods = lodGroup.GetLODs();
                lodGroup.ForceLOD(0);
                currentDamageLevel = 0;
            }
        }

        // Damage display should be the percent of health lost -- between [0,1] -- where 0 is full health and 1 is dead.
        public void DisplayDamage(float damagePercent)
        {
            if (lodGroup != null)
            {
                // Remembers the current stage so that a change, and its direction, can be detected
                // after the search.
                int preLodLevel = currentDamageLevel;
                // Find the new damage level based on the damage percentage and lod levels
                for (int i = lods.Length - 1; i >= 0; i--)
                {
                    if(i == 0)
                    {
                        currentDamageLevel = 0;
                        break;
                    }

                    if (damagePercent < lods[i - 1].screenRelativeTransitionHeight)
                    {
                        // Special case for the last one. We clamp this at the highest damage level so we don't go out of range.
                        if (i == lods.Length - 1)
                        {
                            currentDamageLevel = i;
                            break;
                        }

                        if (damagePercent >= lods[i].screenRelativeTransitionHeight)
                        {
                            currentDamageLevel = i;
                            break;
                        }
                    }
                }

                // Effects and sound are touched only on a change of stage, so repeated calls at
                // the same stage cost nothing.
                if(currentDamageLevel != preLodLevel)
                {
                    bool increaseDamage = currentDamageLevel > preLodLevel;

                    preLodLevel = currentDamageLevel;
                    // Forcing the LOD keeps the mesh on its damage stage regardless of camera
                    // distance.
                    lodGroup.ForceLOD(currentDamageLevel);

                    // Clean up the damage effect
                    if(damageEffect != null)
                    {
                        var main = damageEffect.main;
                        damageEffect.Stop();
                        GameObject.Destroy(damageEffect.gameObject, main.duration);
                        damageEffect = null;
                    }

                    if(increaseDamage)
                    {
                        // Both damageEffectPrefabs and damageClips are indexed by stage, so each
                        // needs an entry for every LOD index. A null prefab skips both the effect
                        // and the sound for that stage.
                        if (damageEffectPrefabs[currentDamageLevel] != null)
                        {
                            // Create the new damage effect
                            damageEffect = GameObject.Instantiate(damageEffectPrefabs[currentDamageLevel]);
                            damageEffect.transform.position = transform.position;
                            damageEffect.transform.rotation = transform.rotation;
                            // Parented so the effect follows the tower.
                            damageEffect.transform.parent = transform;

                            // Play the damage sound if there is one.
                            if (damageClips[currentDamageLevel] != null)
                            {
                                AudioManager.instance.Play3DAudio(audioSource, damageClips[currentDamageLevel]);
                            }
                        }
                    }
                }
            }
        }

        public void DisplayDeath()
        {
            if (!hasDied)
            {
                hasDied = true;

                if (anim != null)
                {
                    anim.Play("Destroy");
                    // The speed is set on the clip's animation state after Play, so it applies to
                    // this playback.
                    anim["Destroy"].speed = animSpeed;
                }
                ParticleSystem fadeEffect = GameObject.Instantiate(destructionEffectPrefab);
                fadeEffect.transform.position = transform.position;
                fadeEffect.transform.rotation = transform.rotation;
                // Parented so the destruction effect stays with the tower.
                fadeEffect.transform.parent = transform;

                foreach (ParticleSystem playMe in playOnDestroy)
                {
                    playMe.Play();
                }
                foreach (GameObject disableMe in disableOnDestroy)
                {
                    disableMe.SetActive(false);
                }

                if(lodGroup != null)
                {
                    // Force the most damaged lod level on death
                    lodGroup.ForceLOD(lods.Length - 1);
                }
                
                // Clean up damage effects
                if(damageEffect != null)
                {
                    damageEffect.Stop();

                    // Fade out the damage effect object
                    var main = damageEffect.main;
                    // The old effect is left to fade out rather than being removed at once.
                    GameObject.Destroy(damageEffect.gameObject, main.duration);
                }

                // Each listed body is released from kinematic control and thrown outward from
                // explosionCenter, so explosionCenter must be set whenever the array is non-empty.
                foreach (Rigidbody physicsObject in physicsObjects)
                {
                    physicsObject.isKinematic = false;
                    physicsObject.detectCollisions = true;
                    physicsObject.useGravity = true;
                    physicsObject.AddExplosionForce(explosionForce, explosionCenter.position, explosionRadius);
                }

                // Silences the looping attack emitters and their audio.
                StopAttackEffects();

                if (audioSource != null && deathClip != null)
                {
                    AudioManager.instance.Play3DAudio(audioSource, deathClip);
                }
            }
        }

        public void SetupAttackEffects(Unit unit)
        {
            parentUnit = unit;
            // Expects the unit's attack stat to be a MultipleAttackStatModifier; otherwise the
            // as-cast yields null and the member access throws. There is one emitter per offset.
            Vector2FixedModifier[] attackPositionOffsets = (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackPositionOffsets;
            attackEffects = new ParticleSystem[attackPositionOffsets.Length];

            AudioCleanUp cleanUp = GetComponent<AudioCleanUp>();
            // Per-emitter audio is created only when both an AudioCleanUp component and the main
            // audio source exist; otherwise attacks play without audio.
            if (cleanUp != null && audioSource != null)
            {
                attackAudioSources = new AudioSource[attackPositionOffsets.Length];
            }

            for (int i = 0; i < attackPositionOffsets.Length; i++)
            {
                // The fixed-point XY offset is converted to a Unity vector and added to the tower
                // position, then its height is replaced by the launch transform's y, so every
                // emitter sits at launch height.
                Vector3 offset = new Vector2Fixed(attackPositionOffsets[i].GetValueX(), attackPositionOffsets[i].GetValueY()).ToVector3();
                Vector3 towerPosition = transform.position + offset;
                towerPosition.y = projectileLaunchTransform.position.y;
                // Starts with no rotation; DisplayAttack and Update turn each emitter toward its
                // target.
                attackEffects[i] = Instantiate(attackEffectPrefab, towerPosition, Quaternion.identity);
                attackEffects[i].transform.parent = this.transform;

                if (attackAudioSources.Length > 0)
                {
                    // Each source copies the main source's volume and 3D settings, so it sounds
                    // like the tower but from its emitter's position. It loops on the AudioCleanUp
                    // looping output with one random clip chosen here, so attackClips needs at
                    // least one entry.
                    attackAudioSources[i] = attackEffects[i].gameObject.AddComponent<AudioSource>();
                    attackAudioSources[i].volume = audioSource.volume;
                    attackAudioSources[i].outputAudioMixerGroup = cleanUp.loopingOutput;
                    attackAudioSources[i].loop = true;
                    attackAudioSources[i].spatialBlend = audioSource.spatialBlend;
                    attackAudioSources[i].minDistance = audioSource.minDistance;
                    attackAudioSources[i].maxDistance = audioSource.maxDistance;
                    attackAudioSources[i].spread = audioSource.spread;
                    attackAudioSources[i].dopplerLevel = audioSource.dopplerLevel;
                    attackAudioSources[i].clip = attackClips[UnityEngine.Random.Range(0, attackClips.Length)];
                }
            }
            if (attackAudioSources.Length > 0)
            {
                // Hands the extra sources to the AudioCleanUp component.
                cleanUp.extraSources = attackAudioSources;
            }
        }

        public void DisplayAttack(int attackIndex, IUnitVisualizer otherUnit)
        {
            // A call while the emitter is already playing does nothing; Update keeps a running
            // emitter aimed.
            if (!attackEffects[attackIndex].isPlaying)
            {
                // Expects the target visualizer to be an IUnityUnitVisualizer with a transform.
                IUnityUnitVisualizer unityUnitViz = otherUnit as IUnityUnitVisualizer;
                Vector3 otherPosition = unityUnitViz.transform.position;
                // Flattening the target's height to the emitter's height makes LookAt turn only
                // around the vertical axis.
                otherPosition.y = attackEffects[attackIndex].transform.position.y;
                attackEffects[attackIndex].transform.LookAt(otherPosition);
                attackEffects[attackIndex].Play();

                if (attackAudioSources.Length > attackIndex)
                {
                    // Each start gets a random pitch inside attackAudioPitchRange.
                    attackAudioSources[attackIndex].pitch = UnityEngine.Random.Range(attackAudioPitchRange.x, attackAudioPitchRange.y);
                    attackAudioSources[attackIndex].Play();
                }
            }
        }

        void Update()
        {
            // Once the unit is dead, the emitters are left as DisplayDeath set them.
            if (parentUnit != null && !parentUnit.Alive)
            {
                return;
            }

            if (attackEffects != null && attackEffects.Length > 0)
            {
                for (int i = 0; i < attackEffects.Length; i++)
                {
                    // An emitter gets 0.25 seconds of play before its target is checked.
                    if (attackEffects[i].isPlaying && attackEffects[i].time > 0.25f)
                    {
                        bool stop = true;

                        // Expects the unit's attack to be MultipleLineAttacks, whose target at
                        // index i belongs to emitter i.
                        MultipleLineAttacks lineAttacks = parentUnit.unitAttack as MultipleLineAttacks;
                        Unit unitAttackTarget = lineAttacks.GetCurrentAttackTarget(i);
                        if (unitAttackTarget != null && unitAttackTarget.Alive)
                        {
                            // Fixed-point distance from the unit to the target, compared with the
                            // integer-cast attack range; a missing, dead or out-of-range target
                            // stops the emitter.
                            Int64 distance = (unitAttackTarget.Position - parentUnit.Position).Length;
                            if (distance <= (int)(parentUnit.unitStatsModifier.attackStat.attackRange))
                            {
                                stop = false;
                            }
                        }

                        if (stop)
                        {
                            attackEffects[i].Stop();
                            if (attackAudioSources.Length > i)
                            {
                                attackAudioSources[i].Stop();
                            }
                        }
                        else
                        {
                            // While the target stays valid, the emitter is re-aimed at its
                            // flattened position every frame.
                            IUnityUnitVisualizer targetViz = unitAttackTarget.unitVisualizer as IUnityUnitVisualizer;
                            Vector3 otherPosition = targetViz.transform.position;
                            otherPosition.y = attackEffects[i].transform.position.y;
                            attackEffects[i].transform.LookAt(otherPosition);
                        }
                    }
                }
            }
        }

        public void StopAttackEffects()
        {
            if (attackEffects != null && attackEffects.Length > 0)
            {
                for (int i = 0; i < attackEffects.Length; i++)
                {
                    attackEffects[i].Stop();
                    if (attackAudioSources.Length > i)
                    {
                        attackAudioSources[i].Stop();
                    }
                }
            }
        }

        public Vector3 GetProjectileOffset(int damageIndex)
        {
            // Returns the launch transform's position relative to its parent, for any damageIndex.
            return projectileLaunchTransform.localPosition;
        }

        public Vector3 GetProjectileTargetOffset()
        {
            // A world-space vector from the tower's root to the target transform.
            return projectileTargetTransform.position - transform.position;
        }

        public LODGroup lodGroup;
        /// <summary>
        /// Cached by Initialize; DisplayDamage reads these as damage thresholds.
        /// </summary>
        LOD[] lods;
        /// <summary>
        /// The current index into lods, and so the damage stage shown.
        /// </summary>
        int currentDamageLevel;
        /// <summary>
        /// The damage particle effect now running, or null.
        /// </summary>
        ParticleSystem damageEffect;

        public void FlashColor(float resetDelay = 0.25f)
        {
            for (int i = 0; i < flashMeshes.Length; i++)
            {
                // Reading .material gives each renderer its own material instance, so only this
                // tower's meshes are tinted.
                flashMeshes[i].material.SetColor("_FlashColor", flashColor);
            }
            // The shader color goes back to black after resetDelay seconds.
            StartCoroutine(ResetFlashColor(resetDelay));
        }

        IEnumerator ResetFlashColor(float delay)
        {
            yield return new WaitForSeconds(delay);
            for (int i = 0; i < flashMeshes.Length; i++)
            {
                flashMeshes[i].material.SetColor("_FlashColor", Color.black);
            }
        }
    }
}
