using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Triggers a chain of EffectPlayer's to play, based on how far the game has progressed.
	/// </summary>
    public class CountdownVisualizer : MonoBehaviour
    {
		public EffectPlayer[] countdownEffectsRed;
		public EffectPlayer[] countdownEffectsBlue;
		public float stopEffectThreshold = 0.9f;
		public Transform shakeTransform;
		public float maxShakeMagnitude;
		public AnimationCurve shakeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public Renderer[] disableOnComplete;

		EffectPlayer[] countdownEffects;
		int effectsPlayed;
		bool countdownActive;
		float shakeMagnitude;
		Vector3 shakeStartPos;

		/// <summary>
		/// Set which effect array to use, based on side and counter events played.
		/// </summary>
		/// <param name="teamSide">0 = Red, 1 = Blue</param>
		public void Init(int teamSide)
		{
			// Calling Init again restarts the chain from the first effect.
			effectsPlayed = 0;
			countdownActive = true;
			countdownEffects = teamSide == 0 ? countdownEffectsRed : countdownEffectsBlue;
			// The shake offsets from the local position captured here, so shakeTransform must be
			// assigned before Init is called.
			shakeStartPos = shakeTransform.localPosition;
		}

		void Update()
		{
			if (shakeMagnitude > 0 && shakeTransform != null)
			{
				shakeTransform.localPosition = shakeStartPos + Random.insideUnitSphere * shakeMagnitude;
			}
		}

		/// <summary>
		/// Compare elapsed time with our duration to play effects in chain.
		/// </summary>
		/// <param name="elapsedTime">Percentage of elapsed time. 0 == start of counter 1 == end of counter</param>
		public void UpdateCountDown(float elapsedTime)
		{
			if (!countdownActive)
				return;

			// An empty effect array never deactivates the countdown, so every call just returns
			// here.
			if (countdownEffects.Length > 0)
			{
				// Stop effects before getting to the end of the counter
				if (elapsedTime >= stopEffectThreshold)
				{
					for (int i = 0; i < countdownEffects.Length; i++)
					{
						countdownEffects[i].Stop();
					}
					countdownActive = false;
				}
				// compare the elapsed time with our interval based on effect count
				// for e.g. if we have 5 effects, the effects play at [0.16, 0.33, 0.5, 0.66, 0.83] ...either increases or reduces if prior effect went off sooner/later
				else if (effectsPlayed < countdownEffects.Length && elapsedTime > (effectsPlayed + 1) / (float)(countdownEffects.Length + 1))
				{
					countdownEffects[effectsPlayed].Play();
					effectsPlayed++;
					// The shake grows through the curve at each fired effect and is never reset
					// here, so it keeps shaking after the countdown stops.
					shakeMagnitude = Mathf.Lerp(0, maxShakeMagnitude, shakeCurve.Evaluate(elapsedTime));
				}
			}
		}
    }
}
