/*
 * Drives the visible damage states of a scenery object by treating the levels of its LODGroup as
 * damage stages rather than distance detail. Start (for objects flagged small) or Initialize reads
 * the LOD list and forces the first level. DisplayDamage then maps a damage fraction to a level
 * and swaps both the forced LOD and the attached damage particle. DisplayDeath switches to the
 * last LOD, spawns the destruction effect and plays its sound, with currentDamageLevel as the
 * state shared between these calls.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class DestructibleObject : MonoBehaviour
    {
        public int objectId = -1;
        public int maxHealth = 1;
        public int radius;

        public bool blockUnits;

        public bool blockUnitsAfterDestroyed;

        public bool isCapturePoint;

        public bool isSmallDestructible;

        public ParticleSystem[] damageEffectPrefabs;

        public ParticleSystem destructionEffectPrefab;

        public Transform destructionEffectPositioner;

        public bool destroyEffectWhenDone = true;

        public AudioSource audioSource;
        public AudioClip destructionAudioClip;

        LODGroup lodGroup;
        LOD[] lods;
        int currentDamageLevel;
        ParticleSystem damageEffect;
        public SphereCollider triggerCollider { get; private set; }

        public void Start()
        {
            // Only objects flagged small get a LOD setup and a trigger sphere here.
            if (isSmallDestructible)
            {
                lodGroup = GetComponent<LODGroup>();
                if (lodGroup != null)
                {
                    lods = lodGroup.GetLODs();
                    lodGroup.ForceLOD(0);
                    // Level 1 rather than 0 matters because DisplayDeath does nothing while the
                    // level is 0.
                    currentDamageLevel = 1;
                }


                // The trigger is a separate child object so it can sit on the Destructible layer
                // at a fixed height. radius is in thousandths of a unit, so 1500 gives 1.5. The
                // centre keeps the object's x and z but uses a world y of 0.4, and SetParent with
                // true keeps that world position.
                var triggerSphere = new GameObject();
                triggerCollider = triggerSphere.AddComponent<SphereCollider>();
                triggerCollider.radius = radius / 1000f;
                triggerCollider.isTrigger = true;
                triggerSphere.transform.position = new Vector3(transform.position.x, 0.4f, transform.position.z);
                triggerSphere.transform.SetParent(transform, true);
                triggerSphere.layer = LayerMask.NameToLayer("Destructible");
            }
        }

        public void Initialize(Unit unit)
        {
            lodGroup = GetComponent<LODGroup>();
            if (lodGroup != null)
            {
                lods = lodGroup.GetLODs();
                lodGroup.ForceLOD(0);
                // Unlike Start, the level starts at 0 here, so DisplayDeath returns early until
                // DisplayDamage has raised it.
                currentDamageLevel = 0;
            }
        }

        /// <summary>
        /// Uses the LODs' screenRelativeTransitionHeight values as damage thresholds. Walking down
        /// from the last LOD, index i is chosen when the value is below the threshold of LOD i-1
        /// and, for any LOD but the last, not below the threshold of LOD i; otherwise the level is
        /// 0. Example with thresholds 0.6, 0.3, 0.0: 0.2 gives level 2, 0.45 gives level 1 and 0.8
        /// gives level 0.
        /// </summary>
        public void DisplayDamage(float damagePercent)
        {
            if (lodGroup != null)
            {
                int newDamageLevel = currentDamageLevel;

                for (int i = lods.Length - 1; i >= 0; i--)
                {
                    if (i == 0)
                    {
                        newDamageLevel = 0;
                        break;
                    }
                    else if (damagePercent < lods[i - 1].screenRelativeTransitionHeight)
                    {
                        if (i == lods.Length - 1)
                        {
                            newDamageLevel = i;
                            break;
                        }
                        else if (damagePercent >= lods[i].screenRelativeTransitionHeight)
                        {
                            //within the bounds of another LOD group, not the last one
                            newDamageLevel = i;
                            break;
                        }
                    }
                }

                // When the level is unchanged nothing happens, so repeated calls with close values
                // do not restart effects.
                if (newDamageLevel != currentDamageLevel)
                {
                    // A new damage effect is only spawned when the level rises; moving to a lower
                    // level just removes the old one.
                    bool displayNew = newDamageLevel > currentDamageLevel;

                    currentDamageLevel = newDamageLevel;

                    lodGroup.ForceLOD(currentDamageLevel);

                    // Stop halts emission, and the object is destroyed after the system's main
                    // duration. The field is then cleared so the new level can hold its own
                    // effect.
                    if (damageEffect != null)
                    {
                        var mainModule = damageEffect.main;
                        damageEffect.Stop();
                        Destroy(damageEffect.gameObject, mainModule.duration);
                        damageEffect = null;
                    }

                    // damageEffectPrefabs is indexed by damage level; a short array or a null slot
                    // means no effect for that level.
                    if (displayNew && damageEffectPrefabs.Length > currentDamageLevel && damageEffectPrefabs[currentDamageLevel] != null)
                    {
                        damageEffect = Instantiate(damageEffectPrefabs[currentDamageLevel], transform.position, transform.rotation);
                        damageEffect.transform.parent = transform;
                    }
                }
            }
        }

        public void DisplayDeath()
        {
            // Level 0 follows either Initialize or an already displayed death, so this guard
            // together with the reset below makes repeat calls do nothing.
            if (currentDamageLevel == 0)
                return;

            currentDamageLevel = 0;

            if (lodGroup != null)
            {
                // The last LOD serves as the destroyed model.
                lodGroup.ForceLOD(lods.Length - 1);
            }

            if (destructionEffectPrefab != null)
            {
                // This local shadows the damageEffect field, so any running damage effect is not
                // stopped here. The instance is parented to destructionEffectPositioner and zeroed
                // locally so it sits exactly at that transform.
                var damageEffect = Instantiate(destructionEffectPrefab, destructionEffectPositioner);

                damageEffect.transform.localPosition = Vector3.zero;
                damageEffect.transform.localRotation = Quaternion.identity;

                // When destroyEffectWhenDone is false the destruction effect stays in the scene.
                if (destroyEffectWhenDone)
                {
                    var mainModule = damageEffect.main;
                    Destroy(damageEffect.gameObject, mainModule.duration);
                }
            }

            if (audioSource != null && destructionAudioClip != null)
            {
                AudioManager.instance.Play3DAudio(audioSource, destructionAudioClip);
            }
        }
    }
}
