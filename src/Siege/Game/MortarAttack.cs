/*
 * Runs a mortar unit as a per-call state machine. It finds a target and walks toward it. Once in
 * range it plays a timed Setup, then fires single timed Attacks with a set-up range, and plays a
 * timed Takedown before it can move again. Each Attack call first counts down the setup and
 * takedown buffers, then runs a periodic scan that switches the unit between fighting and heading
 * home, and then advances the shared attack phase. AttackFinished is where isSetUp flips and the
 * buffers are rearmed, and Initialize must run first because every step reads the cached mortar
 * stats.
 */
using System;
using Dalvodor.Lockstep.Math;
using UnityEngine;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game {
	// Mortar Attack Logic
	// 1. Find the target
	// 2. Approach Target and when at range:
	// 		Setup
	//		Wait a bit
	//		Attack once
	//		Take down
	//		Approach Target while still attacking-ish
	//		Wait a bit
	// 3. Retreat
	
	public class MortarAttack : BaseAttack
	{
		// States
		private enum ActiveAttackType {
			Attack,
			Setup,
			Takedown
		}
		/// <summary>
		/// Its integer value picks the timing slot in durationsUntilDamage and attackDurations:
		/// Attack 0, Setup 1, Takedown 2.
		/// </summary>
		private ActiveAttackType activeAttackType;

		// Cached Variables
		private MortarStat mortarStat;

		// Mutable Variables
		private bool isSetUp;
		/// <summary>
		/// Holds the result of the latest retreat scan between scans; each call copies it into
		/// retreating.
		/// </summary>
		private bool enemiesInRetreatRadius;
		private bool attackSpeedSet;
		/// <summary>
		/// Time gathered toward the next retreat scan; the remainder after a scan carries over.
		/// </summary>
		private long retreatTickMilliseconds;
		/// <summary>
		/// Armed when a takedown finishes; while it is above zero an unset mortar will not start a
		/// new setup.
		/// </summary>
		private long setupBufferRemaining;
		/// <summary>
		/// Armed when a setup finishes; while it is above zero a set-up mortar cannot begin its
		/// takedown, whether for retreat or lost range.
		/// </summary>
		private long takedownBufferRemaining;
		
		// Temp
		private OverlapCircle overlapCircle = new OverlapCircle();

		#region IUnitAttack
		
		// Stat Changes
		public override void Initialize (Unit unit) {
			// The unit's stats must carry a MortarStat, since the retreat, range and buffer steps
			// all read it.
			mortarStat = unit.unitStatsModifier.unitStats.titanStat as MortarStat;
		}

		// Targeting
		public override void TargetFound(Unit unit, int targetIndex, Unit targetUnit) {
			// Targets are only taken while searching or approaching, so a report during an attack
			// never swaps the target being fired on.
			if(currentAttackPhase == AttackPhase.StartTargetSearch ||
			   currentAttackPhase == AttackPhase.WaitingForTarget ||
			   currentAttackPhase == AttackPhase.ApproachingTarget) {
				currentTarget = targetUnit;
				// A set-up mortar stays in place and only takes the new aim; it moves again after
				// a takedown.
				if(!isSetUp) {
					unit.unitMovement.ApproachTarget(unit, currentTarget);
				}
				currentAttackPhase = AttackPhase.ApproachingTarget;
			}
		}

		// Main Logic
		public override void Attack (Unit unit, long elapsedMilliseconds)
		{
			// Buffers only count down while positive, so they stop at zero or slightly below.
			if(setupBufferRemaining > 0) {
				setupBufferRemaining -= elapsedMilliseconds;
			}
			if(takedownBufferRemaining > 0) {
				takedownBufferRemaining -= elapsedMilliseconds;
			}
			
			// Check Retreat
			{
				bool shouldNotRetreat = false;
				// Player 0 at or below -retreatMaxY, or player 1 at or above retreatMaxY, skips
				// the scan and cancels any retreat.
				if(unit.playerIndex == 0 && unit.Position.Y <= -mortarStat.retreatMaxY) {
					shouldNotRetreat = true;
				} else if(unit.playerIndex == 1 && unit.Position.Y >= mortarStat.retreatMaxY) {
					shouldNotRetreat = true;
				}
				
				if(!shouldNotRetreat) {
					retreatTickMilliseconds += elapsedMilliseconds;
					// At most one scan runs per call; with a 500 ms tick and 200 ms frames the
					// counter reads 200, 400, 600, scans, and keeps 100.
					if(retreatTickMilliseconds >= mortarStat.retreatTickDuration) {
						retreatTickMilliseconds -= mortarStat.retreatTickDuration;
						overlapCircle.centerPoint = unit.Position;
						// While retreating the scan uses retreatStopRadius, otherwise
						// retreatStartRadius, so starting and stopping a retreat can use different
						// distances.
						overlapCircle.shapeRadius = retreating ? mortarStat.retreatStopRadius : mortarStat.retreatStartRadius;
						enemiesInRetreatRadius = false;
						// slow but ok because it is done on a tick
						foreach(var targetObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(
							overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
							var checkUnit = targetObject as Unit;
							// Buildings are skipped; the first non-building that passes the target
							// predicate sets the flag.
							if(checkUnit.unitStatsModifier.lifeStat.isBuilding) {
								continue;
							} else {
								enemiesInRetreatRadius = true;
								break;
							}
						}
					}
					// The net effect is that retreating equals the latest scan result.
					if(retreating == false && enemiesInRetreatRadius) {
						retreating = true;
					} else if(retreating == true && !enemiesInRetreatRadius) {
						retreating = false;
					}
				} else {
					retreating = false;
				}
			}

			// AttackPhase
			switch (currentAttackPhase) {
			case AttackPhase.StartTargetSearch:
				// An immobilized mortar stays in this phase and does not request a search.
				if(unit.unitMovement.MovementState == MovementState.Immobilized) {
					return;
				}
				// The result comes back through TargetFound with index 0, which moves the phase to
				// ApproachingTarget.
				unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
				currentAttackPhase = AttackPhase.WaitingForTarget;
				break;
			case AttackPhase.WaitingForTarget:
				break;
			case AttackPhase.ApproachingTarget:
				// When retreating, an unset mortar walks home. A set-up mortar must wait out its
				// takedown buffer first, and until then falls through and keeps fighting.
				if(retreating) {
					if(!isSetUp) {
						unit.unitMovement.ApproachPosition(unit, unit.GetHomeBase().Position);
						return;
					} else {
						if(takedownBufferRemaining <= 0) {
							unit.unitMovement.Stop(unit);
							activeAttackType = ActiveAttackType.Takedown;
							AttackStarted(unit);
							// The starting call's elapsed time counts toward the timing, and
							// StartingAttack keeps adding to it.
							currentAttackElapsedMilliseconds = elapsedMilliseconds;
							currentAttackPhase = AttackPhase.StartingAttack;
							return;
						}
					}
				}
				
				// Sanity Checks
				if((activeAttackType == ActiveAttackType.Takedown)) {
					return;
				}

				// Initial Redeploy Delay
				if(((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration > 0) &&
				   !firstAttackDelayComplete) {
					firstAttackElapsedMilliseconds += elapsedMilliseconds;
					if(firstAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration) {
						firstAttackDelayComplete = true;
					}
					return;
				}

				if(currentTarget == null || currentTarget.Alive == false) {
					unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
					currentAttackPhase = AttackPhase.WaitingForTarget;
					return;
				}
				
				// Retarget if the target is inside the minimum radius
				if(SpatialPartition.ValidObjectInRadius(unit.Position,
				                                        (unit.unitStatsModifier.targetSearchStat as PriorityMinimumSearchStatModifier).minimumSearchRadius,
				                                        currentTarget,
				                                        unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
					unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
					currentAttackPhase = AttackPhase.WaitingForTarget;
					return;
				}
				
				// Setup Buffer
				if(!isSetUp && setupBufferRemaining > 0) {
					return;
				}
				long attackRange = (unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackRange;
				if(isSetUp) {
					attackRange = mortarStat.attackRangeWhileSetup;
				}

				// Check Target
				if(SpatialPartition.ValidObjectInRadius(unit.Position,
				                                        attackRange,
				                                        currentTarget,
				                                        unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
					// Stop reports whether the unit has halted, and the start is retried next call
					// if it has not. An unset mortar's first in-range action is Setup, which
					// AttackFinished turns into Attack.
					if(unit.unitMovement.Stop(unit)) {
						if(!isSetUp) {
							activeAttackType = ActiveAttackType.Setup;
						}
						AttackStarted(unit);
						currentAttackElapsedMilliseconds = elapsedMilliseconds;
						currentAttackPhase = AttackPhase.StartingAttack;
					}
				} else {
					// If the target is out of range while set up, the mortar halts and, once the
					// buffer allows, takes down so that AttackFinished can send it after the
					// target.
					if(isSetUp) {
						unit.unitMovement.Stop(unit);
						if(takedownBufferRemaining <= 0) {
							activeAttackType = ActiveAttackType.Takedown;
							AttackStarted(unit);
							currentAttackElapsedMilliseconds = elapsedMilliseconds;
							currentAttackPhase = AttackPhase.StartingAttack;
						}
					} else if(!optionalTargetSearchScheduled) {
						// If an unset mortar is out of range, it requests one optional search, and
						// the flag blocks repeats.
						optionalTargetSearchScheduled = true;
						unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
					}
				}
				break;
			case AttackPhase.StartingAttack:
				currentAttackElapsedMilliseconds += elapsedMilliseconds;
				// Setup, for example, launches once durationsUntilDamage[1] is reached.
				if(currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[(int)activeAttackType]) {
					AttackLaunched(unit);
					currentAttackPhase = AttackPhase.FinishingAttack;
				}
				break;
			case AttackPhase.FinishingAttack:
				currentAttackElapsedMilliseconds += elapsedMilliseconds;
				// After the full attackDurations slot, AttackFinished applies the type's state
				// change and the timer resets for the next approach.
				if(currentAttackElapsedMilliseconds >= (unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[(int)activeAttackType]) {
					AttackFinished(unit);
					currentAttackPhase = AttackPhase.ApproachingTarget;
					currentAttackElapsedMilliseconds = 0;
				}
				break;
			}
		}
		#endregion

		#region Attack State Implementations
		protected override void AttackStarted(Unit unit) {
			// The visualizer slot follows the type: 0 for Attack, 1 for Setup, 2 for Takedown.
			if(activeAttackType == ActiveAttackType.Attack) {
				// Attack uses the default attack animation
				if(unit.unitVisualizer != null) {
					(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(0, currentTarget.unitVisualizer);
				}
			} else if(activeAttackType == ActiveAttackType.Setup) {
				// Setup uses its own animation
				if(!attackSpeedSet) {
					OffsetAttackSpeed(unit);
				}
				if(unit.unitVisualizer != null) {
					(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(1, currentTarget.unitVisualizer);
				}
			} else if(activeAttackType == ActiveAttackType.Takedown) {
				// Takedown uses its own animation
				if(unit.unitVisualizer != null) {
					(unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted(2, currentTarget.unitVisualizer);
				}
			}
		}
		
		protected override void AttackLaunched(Unit unit) {
			// Only Attack spawns a projectile; Setup and Takedown are timing only.
			if(activeAttackType == ActiveAttackType.Attack) {
				// Attack uses the default projectile
				unit.gameSimulationContext.projectileFactory.SpawnProjectile(0,
				                                                             unit,
				                                                             currentTarget,
				                                                             unit.unitStatsModifier.projectileStat.projectileVelocity,
				                                                             unit.Position,
				                                                             false,
				                                                             unit.unitStatsModifier.projectileStat.projectileOffsetRadius);
				if(unit.unitVisualizer != null) {
					(unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
				}
			} else if(activeAttackType == ActiveAttackType.Setup) {
				// Setup doesn't launch anything
			} else if(activeAttackType == ActiveAttackType.Takedown) {
				// Takedown doesn't launch anything
			}
		}
		
		protected override void AttackFinished(Unit unit) {
			// After Setup, the mortar is set up and must stay so for at least
			// takedownBufferDuration.
			if(activeAttackType == ActiveAttackType.Setup) {
				takedownBufferRemaining = mortarStat.takedownBufferDuration;
				activeAttackType = ActiveAttackType.Attack;
				isSetUp = true;
			}
			// Setup's branch has already switched the type to Attack, so only one branch runs per
			// call.
			if(activeAttackType == ActiveAttackType.Takedown) {
				activeAttackType = ActiveAttackType.Attack;
				isSetUp = false;
				setupBufferRemaining = mortarStat.setupBufferDuration;
				// Movement resumes toward home when retreating, otherwise toward the current
				// target.
				if(retreating) {
					unit.unitMovement.ApproachPosition(unit, unit.GetHomeBase().Position);
				} else {
					unit.unitMovement.ApproachTarget(unit, currentTarget);
				}
			}
		}
		
		protected override void AttackInterrupted(Unit unit) {
			// isSetUp is left as it is, so an interrupted setup is tried again and an interrupted
			// takedown leaves the mortar set up.
			if(activeAttackType == ActiveAttackType.Setup) {
				// Restart setup
				activeAttackType = ActiveAttackType.Attack;
			}
			if(activeAttackType == ActiveAttackType.Takedown) {
				activeAttackType = ActiveAttackType.Attack;
			}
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

		/// <summary>
		/// This runs at most once per instance. It draws a value bounded by attackSpeedOffset from
		/// the simulation's random system and applies it to every attack and until-damage duration.
		/// </summary>
		private void OffsetAttackSpeed(Unit unit) {
			attackSpeedSet = true;
			var changeValue = unit.gameSimulationContext.randomSystem.genrand_intToN(mortarStat.attackSpeedOffset);
			var attackStat = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
			for(int i = 0; i < attackStat.attackDurations.Length; i++) {
				attackStat.attackDurations[i].DecreaseDurationWithMultiplier(changeValue);
			}
			for(int i = 0; i < attackStat.durationsUntilDamage.Length; i++) {
				attackStat.durationsUntilDamage[i].DecreaseDurationWithMultiplier(changeValue);
			}
			// Fake it on the visuals
			if(unit.unitVisualizer != null) {
				unit.unitVisualizer.HandleAttackSpeedChange(changeValue);
			}
		}
	}
}
