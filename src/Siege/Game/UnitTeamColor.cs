using UnityEngine;

namespace Dalvodor.Siege.Game {
	/// <summary>
	/// Applies team-side assets to a unit visualizer. These are a material on the team renderer and
	/// damage and death colors from whichever factory component the coordinator's factory object
	/// carries, with fixed fallbacks. Team-specific effect arrays or particle entries are chosen by
	/// teamSide.
	/// </summary>
	public class UnitTeamColor : MonoBehaviour {

		public Material[] teamMaterial;

		public EffectPlayer[] redWindupEffects;
		public EffectPlayer[] blueWindupEffects;
		public EffectPlayer[] redAttackEffects;
		public EffectPlayer[] blueAttackEffects;

		public ParticleSystem[] unitEffect;
		public ParticleSystem[] spawnEffect;
		public ParticleSystem[] deathEffect;

		public void SetTeamColor(UnitVisualizer unitV, int teamSide) {
			if(null != unitV.teamRenderer) {
				// teamSide indexes directly, so teamMaterial needs one entry per side.
				unitV.teamRenderer.sharedMaterial = teamMaterial[teamSide];
			}
			// The plain factory is tried first, then the resource-loading one, then hardcoded
			// colors.
			UnitVisualizerFactory unitVizFac = GameCoordinator.instance.unitVisualizerFactory.GetComponent<UnitVisualizerFactory>();
			if( unitVizFac != null ) {
				unitV.damageColor = unitVizFac.damageColor[teamSide];
				unitV.deathColor = unitVizFac.deathColor;
			} else {
				ResourceLoadingUnitVisualizerFactory rUnitVizFac = GameCoordinator.instance.unitVisualizerFactory.GetComponent<ResourceLoadingUnitVisualizerFactory>();
				if( rUnitVizFac != null ) {
					unitV.damageColor = rUnitVizFac.damageColor[teamSide];
					unitV.deathColor = rUnitVizFac.deathColor;
				} else {
					unitV.damageColor = Color.black;
					unitV.deathColor = new Color(0.25f, 0.25f, 0.25f, 0.6f);
				}
			}
			// Effects are swapped only when both red and blue arrays are non-empty; otherwise the
			// visualizer keeps its own.
			if(redWindupEffects.Length > 0 && blueWindupEffects.Length > 0) {
				unitV.attackWindupEffects = teamSide == 0 ? redWindupEffects : blueWindupEffects;
			}
			if(redAttackEffects.Length > 0 && blueAttackEffects.Length > 0) {
				unitV.attackEffects = teamSide == 0 ? redAttackEffects : blueAttackEffects;
			}
			// A single-entry array counts as having no per-team variant. Only arrays longer than
			// one are indexed by teamSide.
			if(unitEffect.Length > 1) {
				unitV.unitEffect = unitEffect[teamSide];
			}
			if(spawnEffect.Length > 1) {
				unitV.spawnEffect = spawnEffect[teamSide];
			}
			if(deathEffect.Length > 1) {
				unitV.deathEffect = deathEffect[teamSide];
			}
		}
	}
}
