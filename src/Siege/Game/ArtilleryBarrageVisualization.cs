/*
 * Spawns the barrage's visuals for one impact point: a field effect scaled to the damage radius, a
 * bomb fall timed to the card's damage delay, an optional hit on small destructibles, a decal and
 * the sound. Every spawned field effect is kept in fieldEffects, so RemoveFieldEffectNow can
 * destroy all of them after fieldEffectDestroyDelay. When a plane is set, planeHasFlown makes the
 * plane turn and the sound play only on the first call. Without a plane, the sound plays on every
 * call.
 */
using System.Collections.Generic;
using UnityEngine;

using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class ArtilleryBarrageVisualization : RadiusSpellVisualization
    {
        public Transform plane;
        public float destructibleHitRadius;
        public bool rotationBasedOnPositionX;

        bool planeHasFlown;

        List<GameObject> fieldEffects = new List<GameObject>();

        public override void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
        {
            GameObject fieldEffectObj = null;

            // create field effect
            if (fieldEffectPrefab != null)
            {
                fieldEffectObj = GameObject.Instantiate(this.fieldEffectPrefab, origin.ToVector3(), Quaternion.identity);
                // The scale is damageRadius divided by 1000 and then by fieldEffectBaseRadius;
                // damageRadius 3000 with fieldEffectBaseRadius 1.5 gives a scale of 2.
                fieldEffectObj.transform.localScale = Vector3.one * (((ArtilleryBarrageCardStat)cardStats).damageRadius / 1000f / fieldEffectBaseRadius);

                // The effect turns 180 degrees about y for an object on the positive-x side, or
                // for player index 1 when rotationBasedOnPositionX is off.
                if (rotationBasedOnPositionX)
                {
                    if (this.transform.position.x > 0f)
                    {
                        fieldEffectObj.transform.Rotate(new Vector3(0f, 180f, 0f));
                    }
                }
                else if (cardStats.playerIndex == 1)
                {
                    fieldEffectObj.transform.Rotate(new Vector3(0f, 180f, 0f));
                }

                fieldEffects.Add(fieldEffectObj);
            }

            // bomb delay
            if (fieldEffectObj != null)
            {
                BombDescentEffect bomb = fieldEffectObj.GetComponent<BombDescentEffect>();
                ArtilleryBarrageCardStat cs = cardStats as ArtilleryBarrageCardStat;
                if (bomb != null && cs != null)
                {
                    // This is set right after Instantiate, before the bomb's Start runs, and that
                    // Start then divides it by the game speed multiplier.
                    bomb.bombFallDuration = cs.durationUntilDamage / 1000f;
                }
            }

            // immediate destruction
            if (destructibleHitRadius > 0f)
            {
                DestructionManager.instance.HitSmallDestructibles(origin.ToVector3(), destructibleHitRadius);
            }

            // create decal
            decalSpawner = this.GetComponent<DecalSpawner>();

            if (decalSpawner != null)
            {
                decalSpawner.SpawnDecal(origin.ToVector3());
            }

            if (plane != null)
            {
                if (!planeHasFlown)
                {
                    planeHasFlown = true;
                    AudioManager.instance.PlayCardAudio(fieldEffectAudioClip);

                    if (rotationBasedOnPositionX)
                    {
                        if (this.transform.position.x > 0f)
                        {
                            plane.Rotate(new Vector3(0f, 180f, 0f));
                        }
                    }
                    else if (cardStats.playerIndex == 1)
                    {
                        plane.Rotate(new Vector3(0f, 180f, 0f));
                    }
                }
            }
            else
            {
                AudioManager.instance.PlayCardAudio(fieldEffectAudioClip);
            }

            
        }

        public override void RemoveFieldEffectNow()
        {
            foreach (GameObject fieldEffectObj in this.fieldEffects)
            {
                GameObject.Destroy(fieldEffectObj, fieldEffectDestroyDelay);
            }

            DestroyIfNoEffectsRemain();
        }
    }
}
