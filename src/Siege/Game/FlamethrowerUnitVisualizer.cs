/*
 * Sweeps a flamethrower nozzle across the attack arc while toggling its flame particles. Each
 * attack start cancels any running sweep and begins a new one. Death and interrupted attacks
 * cancel the sweep, reset the sweep transform and stop the flame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class FlamethrowerUnitVisualizer : UnitVisualizer
    {
        public AnimationCurve flameSweepCurve;
        public Transform flameSweepTransform;

        // Normalized sweep time at which the flame should start/be stopped
        public ParticleSystem flameEffect;
        public float flameEffectStart;
        public float flameEffectStop;

        private Coroutine flameSweepCoroutine;

        public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
            KillFlameSweepCoroutine();
            flameSweepCoroutine = StartCoroutine(FlameSweep());

            base.AttackStarted(attackIndex, otherUnit);
        }

        private void KillFlameSweepCoroutine()
        {
            // This acts only when a sweep handle exists. The handle is kept after its sweep
            // finishes, so the reset and Stop still run in that case.
            if (flameSweepCoroutine != null)
            {
                StopCoroutine(flameSweepCoroutine);
                flameSweepCoroutine = null;
                flameSweepTransform.localEulerAngles = Vector3.zero;
                flameEffect.Stop();
            }
        }

        private IEnumerator FlameSweep()
        {
            float duration = (unit.unitStatsModifier.unitStats.attackStat as SingleAttackStat).attackDuration / 1000f;
            // The arc is given in millidegrees and halved for a sweep to either side. An arc of
            // 90000 gives up to 45 degrees, scaled by the curve value.
            float angleMax = (int)(unit.unitStatsModifier.damageStat as ArcSplashDamageStatModifier).arcSplashMillidegrees / 1000f;
            angleMax *= 0.5f;
            float progress = 0f;
            // The sweep runs for attackDuration in seconds, and the last frame clamps t to 1.
            while (progress <= duration)
            {
                progress += Time.deltaTime;
                float t = Mathf.Clamp01(progress / duration);

                float angle = flameSweepCurve.Evaluate(t) * angleMax;

                flameSweepTransform.localEulerAngles = new Vector3(0f, angle, 0f);

                // check for flame effect start/stop
                if (t > flameEffectStart && t < flameEffectStop && !flameEffect.isPlaying)
                {
                    flameEffect.Play();
                }
                else if (t > flameEffectStop && flameEffect.isPlaying)
                {
                    flameEffect.Stop();
                }

                yield return null;
            }

            // Returns the nozzle to centre after the sweep.
            flameSweepTransform.localEulerAngles = Vector3.zero;        
        }

        public override void AnimateDeath()
        {
            KillFlameSweepCoroutine();
            base.AnimateDeath();
        }

        public override void AttackInterrupted(int attackIndex)
        {
            KillFlameSweepCoroutine();
            base.AttackInterrupted(attackIndex);
        }
    }
}
