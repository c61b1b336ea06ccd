/*
 * Shakes a petrified unit's visual with strength that grows over the Petrify stun's remaining
 * time, then plays a sound when the effect is removed. Init reads the duration from the matching
 * StunEffect and saves the shake transform's resting local position. Update jitters that transform
 * each frame, and RemoveEffect puts it back at rest before the base removal.
 */
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class PetrifyUnitEffectVisualizer : UnitEffectVisualizer
    {
        public bool shakeUnit;
        public float maxShakeMagnitude;
        public float shakeDuration { get; set; }
        public AnimationCurve shakeCurve = AnimationCurve.Linear(0,0,1,1);

        public AudioSource audioSource;
        public AudioClip onRemoveAudioClip;

        private Transform shakeTransform;
        private float elapsedTime;
        private float shakeMagnitude;
        private Vector3 shakeStartPos;
        private Coroutine shakeCoroutine;

        public override void Init(Unit unit)
        {
            base.Init(unit);
     
            // If several Petrify stuns exist, the last one iterated sets the duration. With none,
            // shakeDuration keeps its previous value, which starts at 0, and Update then never
            // shakes.
            foreach (StunEffect stunEffect in unit.GetUnitEffects<StunEffect>())
            {
                if (stunEffect.effectId == GameConstants.UnitEffectId.Petrify)
                {
                    shakeDuration = stunEffect.millisecondsTillEffectExpires / 1000.0f;
                }
            }

            if (unitV != null)
            {
                shakeTransform = unitV.shakeTransform;
            }

            if (shakeUnit && shakeTransform != null)
            { 
                shakeStartPos = shakeTransform.localPosition;
                elapsedTime = 0;
            }
            else
            {
                // Shaking is switched off when there is no transform to move, so Update can use
                // shakeTransform without a null check.
                shakeUnit = false;
            }
        }

        void Update()
        {
            if (shakeUnit && shakeDuration > 0)
            {
                elapsedTime += Time.deltaTime;
                if (elapsedTime <= shakeDuration)
                {
                    // The curve maps the elapsed fraction to strength. With the default linear
                    // curve, 1 s into a 4 s petrify gives a quarter of maxShakeMagnitude.
                    shakeMagnitude = Mathf.Lerp(0, maxShakeMagnitude, shakeCurve.Evaluate(elapsedTime / shakeDuration));
                }
                else
                {
                    // Past the duration, the shake holds at full strength until the effect is
                    // removed.
                    shakeMagnitude = maxShakeMagnitude;
                }

                if (shakeMagnitude > 0)
                {
                    // Each frame offsets from the saved start position rather than the current
                    // one, so the jitter never wanders.
                    shakeTransform.localPosition = shakeStartPos + Random.insideUnitSphere * shakeMagnitude;
                }
            }
        }

        public override void RemoveEffect()
        {
            if (shakeUnit && shakeTransform != null)
            {
                shakeTransform.localPosition = shakeStartPos;
            }

            AudioManager.instance.Play3DAudio(audioSource, onRemoveAudioClip);
            base.RemoveEffect();
        }
    }
}
