/*
 * Runs several independent ranged attackers on one unit, one slot per configured attack, each with
 * its own phase, target and timers. Every Attack call advances all the slots. A slot without a
 * live target requests a search, a found target resets that slot's burst clocks, and a target in
 * range of the unit position plus the slot's offset starts a timed attack that spawns projectiles.
 * When a single call's time passes the whole attack duration, SpawnProjectiles catches up by
 * spawning several projectiles at once, capped per frame and placed ahead toward the target.
 * Initialize must run first.
 */
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game {
	public class MultipleRangedAttacks : IUnitAttack, ITargetVerification
	{
		// Fields
		protected class AttackerStatus {
			public AttackPhase currentAttackPhase;
			public Unit currentAttackTarget;
			public long currentAttackElapsedMilliseconds;
			/// <summary>
			/// This is the catch-up clock; it grows only inside SpawnProjectiles and resets when a
			/// new target arrives.
			/// </summary>
			public long currentBurstElapsedMilliseconds;
			public long lastBurstUpdateMilliseconds;
			/// <summary>
			/// The burst time at which the last projectile was due; the next one falls due one
			/// attackDurations step later.
			/// </summary>
			public long lastProjectileMilliseconds;
		}
		/// <summary>
		/// One entry per slot, indexed like the stat arrays and the search index.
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
			// Only a slot that is searching, waiting or approaching accepts a target.
			if(attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.StartTargetSearch ||
			   attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.WaitingForTarget ||
			   attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.ApproachingTarget) {
				attackerStatuses[targetIndex].currentAttackTarget = targetUnit;
				attackerStatuses[targetIndex].currentAttackPhase = AttackPhase.ApproachingTarget;
				// A new target restarts the burst clocks, so catch-up spawning starts fresh.
				attackerStatuses[targetIndex].currentBurstElapsedMilliseconds = 0;
				attackerStatuses[targetIndex].lastBurstUpdateMilliseconds = 0;
				attackerStatuses[targetIndex].lastProjectileMilliseconds = 0;
			}
		}

		// OptionalTargetFound
		public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit) {
			if(attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.StartTargetSearch ||
			   attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.WaitingForTarget ||
			   attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.ApproachingTarget) {
				attackerStatuses[targetIndex].currentAttackTarget = targetUnit;
				attackerStatuses[targetIndex].currentAttackPhase = AttackPhase.ApproachingTarget;
				attackerStatuses[targetIndex].currentBurstElapsedMilliseconds = 0;
				attackerStatuses[targetIndex].lastBurstUpdateMilliseconds = 0;
				attackerStatuses[targetIndex].lastProjectileMilliseconds = 0;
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
						// later slot for this call.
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
						// If this call has also passed the full attack duration, the due
						// projectiles are spawned together and the slot skips FinishingAttack.
						// Otherwise one projectile spawns now and FinishingAttack waits out the
						// rest.
						if(attackerStatuses[i].currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[i]) {
							// Spawn any leftover projectiles
							SpawnProjectiles(unit, i, elapsedMilliseconds);
							attackerStatuses[i].currentAttackPhase = AttackPhase.ApproachingTarget;
							attackerStatuses[i].currentAttackElapsedMilliseconds = 0;
						} else {
							// Spawn a projectile for this attack time
							unit.gameSimulationContext.projectileFactory.SpawnProjectile(i, unit, attackerStatuses[i].currentAttackTarget, unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);
							attackerStatuses[i].currentAttackPhase = AttackPhase.FinishingAttack;
						}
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

		/// <summary>
		/// Advances the slot's burst clock by this call's time and spawns one projectile for each
		/// attackDurations step that has come due since the last one, up to maxProjectilesPerFrame.
		/// </summary>
		private void SpawnProjectiles(Unit unit, int attackerStatusIndex, long elapsedMilliseconds) {
			attackerStatuses[attackerStatusIndex].currentBurstElapsedMilliseconds += elapsedMilliseconds;
			// For example, with attackDurations at 200, a cap of 2 and the clock moving from 0 to
			// 650, projectiles spawn for 200 and 400. At the cap 250 ms remain, numTimes is 1 and
			// lastProjectile jumps to 600, so the one due at 600 is dropped.
			for(int i = 0; i <= unit.unitStatsModifier.projectileStat.maxProjectilesPerFrame; i++) {
				if(i == unit.unitStatsModifier.projectileStat.maxProjectilesPerFrame) {
					// Burst too large, truncate
					long diffUpdateTime = attackerStatuses[attackerStatusIndex].currentBurstElapsedMilliseconds - attackerStatuses[attackerStatusIndex].lastProjectileMilliseconds;
					int numTimes = (int)(diffUpdateTime / (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[attackerStatusIndex]);
					// Lose part of the duration, this avoids overloading the simulation in cases where 1 frame is slow and spawning a bunch of projectiles
					attackerStatuses[attackerStatusIndex].lastProjectileMilliseconds += (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[attackerStatusIndex] * numTimes;
					break;
				} else {
					long targetTime = attackerStatuses[attackerStatusIndex].lastProjectileMilliseconds + (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[attackerStatusIndex];
					if(targetTime <= attackerStatuses[attackerStatusIndex].currentBurstElapsedMilliseconds) {
						Vector2Fixed spawnPosition = unit.Position;
						long lateDuration = attackerStatuses[attackerStatusIndex].currentBurstElapsedMilliseconds - targetTime;
						// A late projectile starts ahead along the line to the target by the
						// distance it would already have flown; at velocity 4000 and 50 ms late,
						// that is 4000*50/1000 = 200.
						spawnPosition += (attackerStatuses[attackerStatusIndex].currentAttackTarget.Position - unit.Position).Normalized * (unit.unitStatsModifier.projectileStat.projectileVelocity * lateDuration / 1000);
						unit.gameSimulationContext.projectileFactory.SpawnProjectile(attackerStatusIndex, unit, attackerStatuses[attackerStatusIndex].currentAttackTarget, unit.unitStatsModifier.projectileStat.projectileVelocity, spawnPosition);
						// Set to the due time rather than the clock, so lateness does not shift
						// the spacing of later projectiles.
						attackerStatuses[attackerStatusIndex].lastProjectileMilliseconds = targetTime;
					} else {
						break;
					}
				}
			}
			attackerStatuses[attackerStatusIndex].lastBurstUpdateMilliseconds = attackerStatuses[attackerStatusIndex].currentBurstElapsedMilliseconds;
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
		/// Resets every slot to StartTargetSearch and tells the visualizer only for slots in
		/// mid-attack.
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
