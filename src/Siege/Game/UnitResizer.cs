/*
 * Animates a transform's local scale between its first recorded scale and a multiple of it through
 * one coroutine. Starting any resize stops the running one, and each resize begins from the
 * current scale.
 */
using UnityEngine;
using System.Collections;

namespace Dalvodor.Siege.Game {

	public class UnitResizer : MonoBehaviour {
		Vector3 initialScale;
		Transform resizingTarget;
		Coroutine resizeCoroutine;

		void OnDestroy() {
			StopAllCoroutines ();
		}

		public void StartEnlargeVisualizer(Transform target, float secondsToEnlarge, float growFactor) {
			if (resizeCoroutine != null) {
				StopCoroutine (resizeCoroutine);
			}
			// Target and initial scale are captured only on the first call. Later calls ignore the
			// target argument, and growth never compounds, e.g. growFactor 1.5 twice still ends at
			// 1.5 times the original.
			if (resizingTarget == null) {
				resizingTarget = target;
				initialScale = resizingTarget.localScale;
			}

			Vector3 fromScale = resizingTarget.localScale;
			Vector3 toScale = initialScale * growFactor;
			resizeCoroutine = StartCoroutine (ResizeVisualizer (fromScale, toScale, secondsToEnlarge));
		}

		/// <summary>
		/// Needs an earlier StartEnlargeVisualizer, since only that call sets the target.
		/// </summary>
		public void ShrinkVisualizer(float secondsToEnlarge) {
			if (resizeCoroutine != null) {
				StopCoroutine (resizeCoroutine);
			}
			Vector3 fromScale = resizingTarget.localScale;
			Vector3 toScale = initialScale;
			resizeCoroutine = StartCoroutine (ResizeVisualizer (fromScale, toScale, secondsToEnlarge));
		}

		IEnumerator ResizeVisualizer(Vector3 fromScale, Vector3 toScale, float secondsToEnlarge) {
			float timePassed = 0f;
			// t = elapsed / duration, stepped once per frame. The final assignment lands exactly
			// on toScale, and a duration of zero or less snaps immediately.
			while (timePassed < secondsToEnlarge) {
				resizingTarget.localScale = Vector3.Lerp (fromScale, toScale, timePassed / secondsToEnlarge);
				yield return null;
				timePassed += Time.deltaTime;
			}
			resizingTarget.localScale = toScale;
			resizeCoroutine = null;
		}
	}
}
