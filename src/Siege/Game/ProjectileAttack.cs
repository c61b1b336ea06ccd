/*
 * Single-target projectile attack hooks: they show the start animation, spawn one projectile from
 * the unit toward the current target at launch, and tell the visualizer on interruption, all on
 * slot 0.
 */
namespace Dalvodor.Siege.Game {
	// Towers and Towers
	// Since not expecting to change, only handles 1 attack type and 1 target
	public class ProjectileAttack : BaseAttack
	{
		// Stat Changes
		public override void Initialize (Unit unit) {
			// Copies the stop-or-not flag from the unit's base attack stats into the inherited
			// field.
			attackWithoutStopping = unit.unitStatsModifier.unitStats.attackStat.attackWithoutStopping;
		}
		
		#region Attack State Implementations
		protected override void AttackStarted(Unit unit) {
			if(unit.unitVisualizer != null) {
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, currentTarget.unitVisualizer);
			}
		}
		
		protected override void AttackLaunched(Unit unit) {
			unit.gameSimulationContext.projectileFactory.SpawnProjectile(0,
			                                                             unit,
			                                                             currentTarget,
			                                                             unit.unitStatsModifier.projectileStat.projectileVelocity,
			                                                             unit.Position);
			// The hit visuals fire together with the spawn, not when the projectile arrives.
			if(unit.unitVisualizer != null) {
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
			}
		}
		
		/// <summary>
		/// Nothing happens here when an attack ends.
		/// </summary>
		protected override void AttackFinished(Unit unit) {
		}
		
		protected override void AttackInterrupted(Unit unit) {
			if(unit.unitVisualizer != null) {
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(0);
			}
		}
		#endregion

		#region Helper Callbacks
		public override void KilledEnemy(Unit unit, Unit enemyUnit) {
		}
		
		public override void UnitDied(Unit unit, Unit deadUnit) {
		}
		
		public override void HandleHealthChange(Unit unit) {
		}
		#endregion
	}
}
