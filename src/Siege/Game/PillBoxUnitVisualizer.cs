/*
 * Drives a building's simultaneous attack beams: one particle system per attack position offset,
 * plus an optional looping audio source for each. SetupAttackEffects builds these once, lazily
 * from AttackStarted if needed. AttackStarted aims and starts the slot for an attack index. Update
 * keeps each playing slot aimed at its current target and stops it once that target is missing,
 * dead or out of range. Death and celebration stop every slot. The arrays are indexed by attack
 * index, so that index must be below the number of offsets.
 */
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class PillBoxUnitVisualizer : BuildingUnitVisualizer
    {
        public ParticleSystem attackEffectPrefab;
        private ParticleSystem[] attackVisuals;
        public AudioClip[] attackClips;
        public Vector2 attackAudioPitchRange;
        /// <summary>
        /// This starts empty rather than null so the length checks work when no per-slot audio is
        /// built. It only gets entries when both an AudioCleanUp and the base audio source exist.
        /// </summary>
        private AudioSource[] attackAudioSources = new AudioSource[0];

        private Unit parentUnit;

        public override void Init(Unit unit)
        {
            base.Init(unit);
            parentUnit = unit;
        }

        protected override void Update()
        {
            base.Update();

            // Effects are left alone once the parent is dead; RunDeathSequence stops them.
            if (parentUnit != null && !parentUnit.Alive)
            {
                return;
            }

            if (attackVisuals != null && attackVisuals.Length > 0)
            {
                for (int i = 0; i < attackVisuals.Length; i++)
                {
                    if (false == attackVisuals[i].isPlaying)
                    {
                        continue;
                    }

                    // A slot is only re-validated after 0.25 s of particle time, so a beam that
                    // just started is not checked against its target yet.
                    if (attackVisuals[i].time > 0.25f)
                    {                                       
                        bool stopAttack = true;

                        MultipleLineAttacks attacks = parentUnit.unitAttack as MultipleLineAttacks;
                        Unit target = attacks.GetCurrentAttackTarget(i) ;
                        if (target != null && target.Alive)
                        {
                            // Distance uses the simulation positions, not the rendered transforms,
                            // and is compared with the attack range cast to int.
                            long distLength = (target.Position - parentUnit.Position).Length;
                            if (distLength <= (int)parentUnit.unitStatsModifier.attackStat.attackRange)
                            {
                                stopAttack = false;
                            }
                        }

                        if (stopAttack)
                        {
                            attackVisuals[i].Stop();

                            if (attackAudioSources.Length > i)
                            {
                                attackAudioSources[i].Stop();
                            }
                        }
                        else
                        {
                            IUnityUnitVisualizer targetUnit = target.unitVisualizer as IUnityUnitVisualizer;
                            Vector3 targetPos = targetUnit.transform.position;
                            // Setting the target height to the beam's own height keeps LookAt
                            // turning the beam only around the vertical axis.
                            targetPos.y = attackVisuals[i].transform.position.y;
                            attackVisuals[i].transform.LookAt(targetPos);

                        }
                    }
                }
            }
        }

        public override void RunDeathSequence()
        {
            StopAttackEffects();
            base.RunDeathSequence();
        }

        public void SetupAttackEffects(Unit unit)
        {
            parentUnit = unit;

            // One slot is built per offset, read from the attack stat cast to
            // MultipleAttackStatModifier.
            Vector2FixedModifier[] posOffsets = (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackPositionOffsets;

            attackVisuals = new ParticleSystem[posOffsets.Length];

            AudioCleanUp cleanUp = GetComponent<AudioCleanUp>();

            if (cleanUp != null && audioSource != null)
            {
                attackAudioSources = new AudioSource[posOffsets.Length];
            }

            for (int i = 0; i < posOffsets.Length; i++)
            {
                // Each offset is converted from fixed-point to a Vector3 and added to the
                // building's position. The height is taken from the projectile launch transform.
                Vector3 posOffset = new Dalvodor.Lockstep.Math.Vector2Fixed(posOffsets[i].GetValueX(), posOffsets[i].GetValueY()).ToVector3();
                Vector3 startPos = transform.position + posOffset;
                startPos.y = projectileLaunchTransform.position.y;

                attackVisuals[i] = Instantiate(attackEffectPrefab, startPos, Quaternion.identity);
                // Parenting to this object keeps the beams with the building.
                attackVisuals[i].transform.parent = this.transform;

                // Each looping source copies the base source's volume and 3D settings and gets a
                // randomly chosen attack clip.
                if (attackAudioSources.Length > 0)
                {
                    attackAudioSources[i] = attackVisuals[i].gameObject.AddComponent<AudioSource>();
                    attackAudioSources[i].volume = this.audioSource.volume;
                    attackAudioSources[i].outputAudioMixerGroup = cleanUp.loopingOutput;
                    attackAudioSources[i].loop = true;
                    attackAudioSources[i].spatialBlend = this.audioSource.spatialBlend;
                    attackAudioSources[i].minDistance = this.audioSource.minDistance;
                    attackAudioSources[i].maxDistance = this.audioSource.maxDistance;
                    attackAudioSources[i].spread = this.audioSource.spread;
                    attackAudioSources[i].dopplerLevel = this.audioSource.dopplerLevel;
                    attackAudioSources[i].clip = attackClips[Random.Range(0, attackClips.Length)];  // Random.Range(0, int) is exclusive for the upper end.
                }
            }

            if (attackAudioSources.Length > 0)
            {
                // The per-slot sources are handed to AudioCleanUp as its extra sources.
                cleanUp.extraSources = attackAudioSources;
            } 
        }

        public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
            // Lazy setup uses the unit saved in Init.
            if (attackVisuals == null)
            {
                SetupAttackEffects(parentUnit);
            }

            // A slot that is already playing is left alone, so repeated calls for the same index
            // don't restart its beam or sound; Update then keeps it aimed.
            if (!attackVisuals[attackIndex].isPlaying)
            {
                IUnityUnitVisualizer targetUnit = otherUnit as IUnityUnitVisualizer;
                Vector3 targetPos = targetUnit.transform.position;
                targetPos.y = attackVisuals[attackIndex].transform.position.y;
                attackVisuals[attackIndex].transform.LookAt(targetPos);
                attackVisuals[attackIndex].Play();

                if (attackAudioSources.Length > attackIndex)
                {
                    // Each start draws a fresh pitch between attackAudioPitchRange.x and
                    // attackAudioPitchRange.y.
                    attackAudioSources[attackIndex].pitch = Random.Range(attackAudioPitchRange.x, attackAudioPitchRange.y);
                    attackAudioSources[attackIndex].Play();
                }
            }
        }

        public void StopAttackEffects()
        { 
            // This does nothing before setup, while attackVisuals is still null.
            if (attackVisuals != null && attackVisuals.Length > 0)
            {
                for (int i = 0; i < attackVisuals.Length; i++)
                {
                    attackVisuals[i].Stop();

                    if (attackAudioSources.Length > i)
                    {
                        attackAudioSources[i].Stop();
                    }
                }
            }
        }    

        public override void PlayCelebration(bool winner)
        {
            StopAttackEffects();
            base.PlayCelebration(winner);
        }
    }
}
