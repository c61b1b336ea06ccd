using UnityEngine;

namespace Dalvodor.Siege.Game {
	/// <summary>
	/// Team-coloured effect whose size comes from the effect parameter.
	/// </summary>
	public class UnitEffectVisualizerAura : UnitEffectVisualizerTeamColor {
		public float auraBaseRadius;

		public override void SetEffectParameter (long parameterValue) {
			base.SetEffectParameter (parameterValue);

			var parentTransform = this.transform.parent;

			// scale is local to parents,
			// so unparent while scaling to avoid warning spam in console

			transform.parent = null;
			transform.localScale = Vector3.one;
			// The parameter is in thousandths, e.g. 2500 gives a radius of 2.5; divided by
			// auraBaseRadius, the prefab's own radius, for the scale.
			float auraRadius = parameterValue / 1000f;
			transform.localScale = Vector3.one * (auraRadius / auraBaseRadius);
			transform.SetParent (parentTransform, true);
		}
	}
}
