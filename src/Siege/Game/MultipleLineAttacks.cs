/*
 * Runs several independent attackers on one unit, one slot per configured attack, each with its
 * own phase, target and timer. Every Attack call advances all the slots. A slot without a live
 * target requests a search with its index, TargetFound or OptionalTargetFound fills it, and a slot
 * whose target lies within range of the unit position plus that slot's offset plays a timed attack
 * that applies damage directly. VerifyTargetObject keeps the slots on different targets, and
 * Initialize must run first to build the slots.
 */
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game {
	public class MultipleLineAttacks : IUnitAttack, ITargetVerification
	{
		// Fields
		protected class AttackerStatus {
			public AttackPhase currentAttackPhase;
			public Unit currentAttackTarget;
			public long currentAttackElapsedMilliseconds;
		}
		/// <summary>
		/// One entry per slot, indexed by the same number used in searches and in the attack stat
		/// arrays.
		/// </summary>
		protected AttackerStatus[] attackerStatuses;
		
		// Properties
		public virtual Unit currentTarget {
			// There is no single target here: reads give null and writes are ignored.
			get {
				return null;
			}
			set {
			}
		}
		public bool retreating {
			get;
			set;
		}
		
		public AttackPhase currentAttackPhase {
			get {
				// Always reports ApproachingTarget, whatever the slots are doing.
				return AttackPhase.ApproachingTarget;
			}
		}

		// Stat Changes
		public virtual void Initialize (Unit unit) {
			// The number of slots comes from numberOfAttacks.
			int numberOfAttacks = (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).numberOfAttacks;
			attackerStatuses = new AttackerStatus[numberOfAttacks];
			for(int i = 0; i < attackerStatuses.Length; i++) {
				attackerStatuses[i] = new AttackerStatus();
			}
		}

		// TargetFound
		public virtual void TargetFound(Unit unit, int targetIndex, Unit targetUnit) {
			// Only a slot that is searching, waiting or approaching accepts a target; a slot in
			// mid-attack keeps its own target.
			if(attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.StartTargetSearch ||
			   attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.WaitingForTarget ||
			   attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.ApproachingTarget) {
				attackerStatuses[targetIndex].currentAttackTarget = targetUnit;
				attackerStatuses[targetIndex].currentAttackPhase = AttackPhase.ApproachingTarget;
			}
		}

		// OptionalTargetFound
		public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit) {
			if(attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.StartTargetSearch ||
			   attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.WaitingForTarget ||
			   attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.ApproachingTarget) {
				attackerStatuses[targetIndex].currentAttackTarget = targetUnit;
				attackerStatuses[targetIndex].currentAttackPhase = AttackPhase.ApproachingTarget;
			}
		}

		// Main Logic
		public virtual void Attack (Unit unit, long elapsedMilliseconds)
		{
			for(int i = 0; i < attackerStatuses.Length; i++) {
				switch (attackerStatuses[i].currentAttackPhase) {
				case AttackPhase.StartTargetSearch:
					if(unit.unitMovement.MovementState == MovementState.Immobilized ||
					   unit.unitMovement.DesiredMovementState == MovementState.Immobilized) {
						// This returns instead of breaking, so an immobilized unit skips every
						// later slot for this call, including slots in mid-attack.
						return;
					}
					unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
					attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
					break;
				case AttackPhase.WaitingForTarget:
					break;
				case AttackPhase.ApproachingTarget:
					if(attackerStatuses[i].currentAttackTarget == null ||
					   attackerStatuses[i].currentAttackTarget.Alive == false) {
						unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
						attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
						break;
					}
					// Shift attack position based on index
					Vector2Fixed attackingPosition = unit.Position + (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackPositionOffsets[i];
					if(SpatialPartition.ValidObjectInRadius(attackingPosition,
					                                        (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[i],
					                                        attackerStatuses[i].currentAttackTarget,
					                                        unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
						if(unit.unitVisualizer != null) {
							(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(i, attackerStatuses[i].currentAttackTarget.unitVisualizer);
						}
						attackerStatuses[i].currentAttackPhase = AttackPhase.StartingAttack;
						// The starting call's elapsed time counts toward the damage time.
						attackerStatuses[i].currentAttackElapsedMilliseconds = elapsedMilliseconds;
					} else {
						// An out-of-range slot goes back to waiting for a search rather than
						// moving closer.
						unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
						attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
						break;
					}
					break;
				case AttackPhase.StartingAttack:
					attackerStatuses[i].currentAttackElapsedMilliseconds += elapsedMilliseconds;
					if(attackerStatuses[i].currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[i]) {
						// Damage is applied once, directly, at durationsUntilDamage; the slot then
						// waits out the rest of attackDurations.
						unit.unitDamage.ApplyDamage(i, unit, attackerStatuses[i].currentAttackTarget);
						attackerStatuses[i].currentAttackPhase = AttackPhase.FinishingAttack;
					}
					break;
				case AttackPhase.FinishingAttack:
					attackerStatuses[i].currentAttackElapsedMilliseconds += elapsedMilliseconds;
					if(attackerStatuses[i].currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[i]) {
						attackerStatuses[i].currentAttackPhase = AttackPhase.ApproachingTarget;
						attackerStatuses[i].currentAttackElapsedMilliseconds = 0;
					}
					break;
				}
			}
		}

		// GetCurrentAttackTarget
		public Unit GetCurrentAttackTarget(int attackIndex) {
			// Returns the slot's last assigned target, which can be null or dead.
			return attackerStatuses[attackIndex].currentAttackTarget;
		}
		
		#region ITargetVerification
		/// <summary>
		/// Rejects any unit that some slot is already targeting.
		/// </summary>
		public virtual bool VerifyTargetObject(ISpatialObject spatialObject) {
			var unit = spatialObject as Unit;
			for(int i = 0; i < attackerStatuses.Length; i++) {
				if(attackerStatuses[i].currentAttackTarget == unit) {
					return false;
				}
			}
			return true;
		}
		#endregion
		
		/// <summary>
		/// Sends every slot back to StartTargetSearch and tells the visualizer only for slots in
		/// mid-attack; existing targets stay until a search replaces them.
		/// </summary>
		public void InterruptAttacks(Unit unit) {
			for(int i = 0; i < attackerStatuses.Length; i++) {
				if(attackerStatuses[i].currentAttackPhase == AttackPhase.StartingAttack ||
				   attackerStatuses[i].currentAttackPhase == AttackPhase.FinishingAttack) {
					if(unit.unitVisualizer != null) {
						(unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted(i);
					}
				}
				attackerStatuses[i].currentAttackPhase = AttackPhase.StartTargetSearch;
			}
		}
		
		public void KilledEnemy(Unit unit, Unit enemyUnit) {
		}
		
		public void UnitDied(Unit unit, Unit deadUnit) {
		}
		
		public void HandleHealthChange(Unit unit) {
		}
	}
}
