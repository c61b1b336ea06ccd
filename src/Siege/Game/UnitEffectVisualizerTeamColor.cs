/*
 * Chooses team-specific color, material and particle arrays from paired red and blue fields before
 * running the base Init. A base array is replaced only when the team's array is non-empty. The
 * whole setup is skipped on buildings unless allowOnBuildings is set.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game {
	public class UnitEffectVisualizerTeamColor : UnitEffectVisualizer {
		public Color[] meshColors;
		public Material[] unitEffectMaterials;
		public ParticleSystem[] playOnAdd_Red;
		public ParticleSystem[] playOnRemove_Red;
		public ParticleSystem[] stopOnRemove_Red;
		public ParticleSystem[] playOnTick_Red;
		public ParticleSystem[] playOnAdd_Blue;
		public ParticleSystem[] playOnRemove_Blue;
		public ParticleSystem[] stopOnRemove_Blue;
		public ParticleSystem[] playOnTick_Blue;

		public bool allowOnBuildings;

		public override void Init(Unit unit) {
			// Returning here skips the base Init, so nothing is registered, parented or played for
			// the building.
			if( !allowOnBuildings && (bool)unit.unitStatsModifier.lifeStat.isBuilding){
				return;
			}

			// A team material of 0 selects red, and any other value selects blue. meshColors and
			// unitEffectMaterials need two entries whenever their flags are on.
			int teamMaterialIndex = GameCoordinator.instance.teamMaterialIndex[unit.playerIndex] == 0 ? 0 : 1;

			if(changeUnitColor) {
				meshColor = meshColors[teamMaterialIndex];
			}
			if(changeUnitMaterial) {
				unitEffectMaterial = unitEffectMaterials[teamMaterialIndex];
			}

			// An empty team array leaves the base array as set in the inspector, e.g. no red add
			// particles keeps playOnAdd.
			if( teamMaterialIndex == 0 && playOnAdd_Red.Length > 0) {
				playOnAdd = playOnAdd_Red;
			}
			if( teamMaterialIndex == 1 && playOnAdd_Blue.Length > 0) {
				playOnAdd = playOnAdd_Blue;
			}

			if( teamMaterialIndex == 0 && (playOnRemove_Red.Length > 0) ) {
				playOnRemove = playOnRemove_Red;
			}
			if( teamMaterialIndex == 1 && (playOnRemove_Blue.Length > 0) ) {
				playOnRemove = playOnRemove_Blue;
			}

			if( teamMaterialIndex == 0 && (stopOnRemove_Red.Length > 0) ) {
				stopOnRemove = stopOnRemove_Red;
			}
			if( teamMaterialIndex == 1 && (stopOnRemove_Blue.Length > 0) ) {
				stopOnRemove = stopOnRemove_Blue;
			}

			if( teamMaterialIndex == 0 && playOnTick_Red.Length > 0) {
				playOnTick = playOnTick_Red;
			}
			if( teamMaterialIndex == 1 && playOnTick_Blue.Length > 0) {
				playOnTick = playOnTick_Blue;
			}

			base.Init (unit);
		}
	}
}
