/*
 * Projectile attack that keeps ProjectileAttack's timing and visuals but launches for target slot
 * 0 with two extra arguments: false and the projectile offset radius.
 */
namespace Dalvodor.Siege.Game {
	// Turrets
	// Since not expecting to change, only handles 1 attack type and 1 target
	public class NonTrackingProjectileAttack : ProjectileAttack
	{
		protected override void AttackLaunched(Unit unit) {
			unit.gameSimulationContext.projectileFactory.SpawnProjectile(0,
			                                                             unit,
			                                                             currentTarget,
			                                                             unit.unitStatsModifier.projectileStat.projectileVelocity,
			                                                             unit.Position,
			                                                             false,
			                                                             unit.unitStatsModifier.projectileStat.projectileOffsetRadius);
			// The hit is signalled to the visualizer at launch rather than when the projectile
			// lands.
			if(unit.unitVisualizer != null) {
				(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
			}
		}
	}
}
