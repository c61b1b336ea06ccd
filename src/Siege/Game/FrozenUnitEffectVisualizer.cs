/*
 * Shows a freeze effect on a unit. Init hides the ice transform; only when the unit's visualizer
 * is a Unity one, it gives the ice a random yaw between -35 and 10 degrees and starts a coroutine
 * that grows the ice from zero to full size over iceScaleDuration seconds. RemoveEffect hides the
 * ice before the base removal runs.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class FrozenUnitEffectVisualizer : UnitEffectVisualizer
	{
		public Transform iceEffect;
		public float iceScaleDuration;


		public FrozenUnitEffectVisualizer()
		{
		}
		public override void Init(Unit unit)
		{
			base.Init(unit);
			this.iceEffect.gameObject.SetActive(false);
			IUnityUnitVisualizer unityUnitVisualizer = unit.unitVisualizer as IUnityUnitVisualizer;
			if (unityUnitVisualizer != null)
			{
				this.iceEffect.transform.localEulerAngles = new Vector3(0f, UnityEngine.Random.Range(-35f, 10f), 0f);
				base.StartCoroutine(this.ScaleIce());
			}
		}
		public override void RemoveEffect()
		{
			this.iceEffect.gameObject.SetActive(false);
			base.RemoveEffect();
		}
		private IEnumerator ScaleIce()
		{
			this.iceEffect.gameObject.SetActive(true);
			this.iceEffect.localScale = Vector3.zero;
			float progress = 0f;
			while (progress <= this.iceScaleDuration)
			{
				progress += Time.deltaTime;
				// Lerp clamps the ratio, so with a 0.5 s duration at 60 fps the scale rises about
				// 0.033 per frame, and the last overshooting frame still stops at 1.
				this.iceEffect.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, progress / this.iceScaleDuration);
				yield return null;
			}
			this.iceEffect.transform.localScale = Vector3.one;
			yield break;
		}
	}
}
