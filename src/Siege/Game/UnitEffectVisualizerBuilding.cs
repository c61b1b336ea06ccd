/*
 * For building units, spawns a team-specific tower or castle effect at the building and, on
 * removal, a matching end effect that lives one second. Removal uses its own teardown instead of
 * the inherited one. Non-building units get the unchanged team-color behaviour. For buildings, the
 * base Init still runs afterwards, and it returns early unless allowOnBuildings is set.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game {
	public class UnitEffectVisualizerBuilding : UnitEffectVisualizerTeamColor {
		public GameObject[] towerEffect;
		public GameObject[] towerEndEffect;
		public GameObject[] castleEffect;
		public GameObject[] castleEndEffect;
		public float nonKingdomTowerScale = 0.6f;

		bool isBuilding;
		bool isTower;
		bool isCastle;
		IUnityUnitVisualizer UnitV;
		GameObject unitEffect;
		GameObject unitEndEffectPrefab;

		public override void Init (Unit unit) {
			if((bool)unit.unitStatsModifier.lifeStat.isBuilding) {
				isBuilding = true;
				// Any nonzero team material maps to 1, so each prefab array needs entries 0 and 1.
				int teamMaterialIndex = GameCoordinator.instance.teamMaterialIndex[unit.playerIndex] == 0 ? 0 : 1;
				isTower = unit.unitStatsModifier.unitStats.lifeStat.isTower;
				isCastle = unit.unitStatsModifier.unitStats.lifeStat.isCastle;
				UnitV = unit.unitVisualizer as IUnityUnitVisualizer;
				if (UnitV != null) {
					GameObject unitEffectPrefab = null;
					if (isCastle) {
						unitEffectPrefab = castleEffect [teamMaterialIndex];
						unitEndEffectPrefab = castleEndEffect [teamMaterialIndex];
					} else {
						unitEffectPrefab = towerEffect [teamMaterialIndex];
						unitEndEffectPrefab = towerEndEffect [teamMaterialIndex];
					}
					// Spawned with the prefab's own rotation and, at first, no parent.
					unitEffect = GameObject.Instantiate (unitEffectPrefab, UnitV.transform.position, unitEffectPrefab.transform.rotation);
					// Castles stay unparented, and player 1's castle is turned 180 degrees about
					// y. Other buildings are parented so they follow the unit.
					if (isCastle) {
						if (unit.unitStatsModifier.unitStats.playerIndex == 1) {
							unitEffect.transform.Rotate (new Vector3(0, 180, 0));
						}
					} else {
						unitEffect.transform.parent = UnitV.transform;
						if (!isTower) {
							// Buildings that are neither tower nor castle are shrunk, e.g. 0.6 of
							// full size.
							unitEffect.transform.localScale = Vector3.one * nonKingdomTowerScale;
						}
					}
				}
			}
			base.Init (unit);
		}

		public override void RemoveEffect () {
			// Non-building units use the inherited teardown.
			if (!isBuilding) {
				base.RemoveEffect ();
				return;
			}
			if (unitEndEffectPrefab != null) {
				// The end effect is spawned at the live effect's pose and scaled like it.
				GameObject endEffect = GameObject.Instantiate (unitEndEffectPrefab, unitEffect.transform.position, unitEffect.transform.rotation);
				if (!isCastle && !isTower) {
					endEffect.transform.localScale = Vector3.one * nonKingdomTowerScale;
				}
				GameObject.Destroy (endEffect, 1f);
			}
			GameObject.Destroy (unitEffect);
			// This path does not unregister from the unit visualizer or touch the removal
			// particles.
			if (this != null) {
				transform.SetParent (null, true);
				Object.Destroy (this.gameObject, destroyVisualDelay);
				Object.Destroy (this);
			}
		}	
	}
}
