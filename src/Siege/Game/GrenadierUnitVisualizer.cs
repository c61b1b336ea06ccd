/*
 * Grenadier visualizer that, on attack index 1, spawns a grenade prefab at the unit's position and
 * sends it to the position the grenade attack last recorded. Init shows the grenade model for the
 * unit's team side and caches the grenade timings from the unit's stats.
 */
using System;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class GrenadierUnitVisualizer : UnitVisualizer
	{
		public GrenadeVisualizer grenadePrefab;
		public GameObject[] teamColorGrenades;
		private GrenadierAttack grenadierAttack;
		private float grenadeTravelDuration;
		private float grenadeFuseDuration;


		public GrenadierUnitVisualizer()
		{
		}
		public override void Init(Unit unit)
		{
			base.Init(unit);
			for (int i = 0; i < this.teamColorGrenades.Length; i++)
			{
				this.teamColorGrenades[i].SetActive(i == this.TeamSide);
			}
			this.grenadierAttack = (unit.unitAttack as GrenadierAttack);
			GrenadierStat grenadierStat = unit.unitStatsModifier.unitStats.titanStat as GrenadierStat;
			// Stat durations are integer milliseconds; for example, 1500 becomes 1.5 seconds for
			// GrenadeVisualizer.
			this.grenadeTravelDuration = (float)grenadierStat.grenadeTravelDuration / 1000f;
			this.grenadeFuseDuration = (float)grenadierStat.grenadeFuseDuration / 1000f;
		}
		public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
		{
			base.AttackStarted(attackIndex, otherUnit);
		}
		public override void FireAttack(int attackIndex, IUnitVisualizer otherUnit)
		{
			base.FireAttack(attackIndex, otherUnit);
			// Other attack indices, or a missing prefab, get only the base handling.
			if (attackIndex == 1 && this.grenadePrefab != null)
			{
				GrenadeVisualizer grenadeVisualizer = UnityEngine.Object.Instantiate<GrenadeVisualizer>(this.grenadePrefab);
				grenadeVisualizer.transform.position = base.transform.position;
				grenadeVisualizer.Initialize(this.grenadeTravelDuration, this.grenadeFuseDuration, this.grenadierAttack.lastGrenadePos.ToVector3(), this.TeamSide);
			}
		}
	}
}
