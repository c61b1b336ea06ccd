/*
 * Sinks a spawning unit's visual below its resting local position, then raises it back over the
 * remaining time of the unit's PortalSpawnRiseEffect. Init saves the resting and sunken positions.
 * TickEffect replays the tick particles and starts the RiseUnit coroutine. RemoveEffect stops that
 * coroutine and restores the resting position.
 */
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class PortalUnitEffectVisualizer : UnitEffectVisualizerTeamColor
    {

        public float riseDepthGround;
        public float riseDepthFlying;

        private float riseDepth;
        private float riseDuration;

        private Transform riseTransform;
        private Vector3 startPosition;
        private Vector3 undergroundPosition;

        private Coroutine riseCoroutine;

        public override void Init(Unit unit)
        {
            base.Init(unit);

            IUnityUnitVisualizer unitV = unit.unitVisualizer as IUnityUnitVisualizer;
            riseTransform = unitV.shakeTransform;

            // A local height above 2 is treated as a flying unit and uses the flying depth.
            riseDepth = riseTransform.localPosition.y > 2.0f ? riseDepthFlying : riseDepthGround;
            // Milliseconds become seconds, so 1200 ms gives a 1.2 s rise.
            riseDuration = unit.GetUnitEffect<PortalSpawnRiseEffect>().millisecondsTillEffectExpires / 1000.0f;

            if (riseTransform != null)
            {
                startPosition = riseTransform.localPosition;
                // The unit stays sunk until TickEffect starts the rise.
                riseTransform.localPosition -= Vector3.up * riseDepth;
                undergroundPosition = riseTransform.localPosition;
            }
        }

        public override void RemoveEffect()
        {
            base.RemoveEffect();

            if (riseCoroutine != null)
            {
                StopCoroutine(riseCoroutine);
            }

            if (riseTransform != null)
            {
                // Restoring here leaves the unit at rest even if the effect ends before the rise
                // finishes.
                riseTransform.localPosition = startPosition;
            }
        }

        public override void TickEffect()
        {
            for (int i = 0; i < playOnTick.Length; i++)
            {
                playOnTick[i].Play();
            }

            if (riseTransform != null)
            {
                riseCoroutine = StartCoroutine(RiseUnit());
            }
        }

        private System.Collections.IEnumerator RiseUnit()
        {
            float progress = 0;

            // t is clamped, and the assignment after the loop lands exactly on the resting
            // position.
            while (progress <= riseDuration)
            {
                progress += Time.deltaTime;
                float t = Mathf.Clamp01(progress / riseDuration);

                riseTransform.localPosition = Vector3.Lerp(undergroundPosition, startPosition, t);

                yield return null;
            }

            riseTransform.localPosition = startPosition;
        }
    }
}
