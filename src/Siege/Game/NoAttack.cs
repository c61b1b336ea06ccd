/*
 * Attack behaviour for units that never attack: every callback does nothing, there is never a
 * target, and the phase always reads ApproachingTarget.
 */
namespace Dalvodor.Siege.Game {
	public class NoAttack : IUnitAttack
	{
		public Unit currentTarget {
			get {
				return null;
			}
		}

		/// <summary>
		/// The value is stored, but nothing here reads it.
		/// </summary>
		public bool retreating {
			get;
			set;
		}

		public AttackPhase currentAttackPhase {
			get {
				return AttackPhase.ApproachingTarget;
			}
		}

		public void Initialize (Unit unit)
		{
		}

		public void Attack (Unit unit, long elapsedMilliseconds)
		{
		}

		public void TargetFound(Unit unit, int targetIndex, Unit targetUnit) {
		}
		
		public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit) {
		}

		public void InterruptAttacks(Unit unit) {
		}

		public void KilledEnemy(Unit unit, Unit enemyUnit) {
		}
		
		public void UnitDied(Unit unit, Unit deadUnit) {
		}
		
		public void HandleHealthChange(Unit unit) {
		}
	}
}
