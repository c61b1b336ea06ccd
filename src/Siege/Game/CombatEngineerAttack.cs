/*
 * Runs a combat engineer's per-tick attack state machine, switching between repairing friendly
 * buildings and shooting projectiles at enemies. In each approach tick it calls FindRepairTarget,
 * which picks a damaged tower or an owned capture point. That choice goes through
 * BuildingCanBeTargeted, which keeps a per-building engineer cap in a CombatEngineerLimiterEffect
 * attached to the building. A repair target found this way replaces currentTarget and sets Repair
 * mode; otherwise the unit uses Ranged mode and the normal enemy search. The starting and
 * finishing phases then time the swing, and AttackLaunched either applies the Base attack directly
 * to the building or spawns a projectile.
 */
namespace Dalvodor.Siege.Game
{
    using System.Collections.Generic;
    using Dalvodor.Lockstep.SpatialSystem;
    using UnityEngine;

    /// <summary>
    /// Combat engineer attack. The unit searches for and repairs the nearest
    ///     damaged friendly building it can target. The order of repair priority is:
    ///     - Towers (fore then back)
    ///     - Capture points (nearest)
    /// When no building needs repair, the unit uses its ranged attack. While it is
    ///     occupying a capture point, it only repairs that point.
    /// </summary>
    public class CombatEngineerAttack : ProjectileAttack
    {
        /// <summary>
        /// Decides what approach, start and launch do with currentTarget: Repair uses
        /// attackRanges[0] and a direct Base attack, Ranged uses attackRanges[1] and a projectile.
        /// </summary>
        private enum ActiveAttackType
        {
            Repair,
            Ranged,
        }

        /// <summary>
        /// Set to Ranged in Initialize, then set again on every approach tick from whether
        /// FindRepairTarget found anything.
        /// </summary>
        private ActiveAttackType activeAttackType;

        /// <summary>
        /// Result of the latest FindRepairTarget call; null means nothing needs repair, which sends
        /// the unit to Ranged mode.
        /// </summary>
        private Unit repairTarget;

        /// <summary>
        /// Fetched lazily on the first FindRepairTarget call and reused after that; the repair
        /// distance check also reads its occupyingPoint and occupantId.
        /// </summary>
        private CapturePointUnitEffect capturePointUnitEffect;

        /// <summary>
        /// Supplies maxEngineersPerBuilding; a value of zero or less turns off both the engineer
        /// cap and the standing-position approach.
        /// </summary>
        private CombatEngineerStat combatEngineerStat;

        public override void Initialize(Unit unit)
        {
            base.Initialize(unit);

            this.activeAttackType = ActiveAttackType.Ranged;

            // The as cast yields null if the titan stat is another type, and the later reads of
            // maxEngineersPerBuilding rely on it being a CombatEngineerStat.
            this.combatEngineerStat = unit.unitStatsModifier.unitStats.titanStat as CombatEngineerStat;
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {
            switch (this.currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    // Returning leaves the phase at StartTargetSearch, so the search is tried
                    // again on the next tick once the unit can move.
                    if (unit.unitMovement.MovementState == MovementState.Immobilized)
                    {
                        // Zero deadzone
                        return;
                    }

                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                    this.currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;
                // This phase does nothing here, so it only changes when something outside this
                // method moves the phase on.
                case AttackPhase.WaitingForTarget:
                    // NoOp
                    break;
                case AttackPhase.ApproachingTarget:
                    // Runs on every approach tick, before the first-attack delay gate, so the
                    // engineer keeps heading toward a building that needs repair while that delay
                    // is still counting.
                    this.FindRepairTarget(unit);

                    if (this.repairTarget != null)
                    {
                        // On a target switch, this engineer's slot on the old building's limiter
                        // is released so it stops counting toward that building's cap.
                        if (this.currentTarget != this.repairTarget)
                        {
                            // currentTarget can be null here when no target is set yet or it was
                            // cleared, in which case there is no prior slot to release.
                            CombatEngineerLimiterEffect priorEffect = this.currentTarget != null ? this.currentTarget.GetUnitEffect<CombatEngineerLimiterEffect>() : null;
                            if (priorEffect != null)
                            {
                                priorEffect.RemoveEngineer(unit);
                            }

                            this.currentTarget = this.repairTarget;
                        }

                        CombatEngineerLimiterEffect newEffect = this.repairTarget.GetUnitEffect<CombatEngineerLimiterEffect>();
                        if (newEffect != null)
                        {
                            // Registers this engineer with the building's limiter;
                            // BuildingCanBeTargeted then returns true for it on that building even
                            // when the cap is reached.
                            newEffect.AddEngineer(unit);
                        }

                        // With a cap in force, the limiter supplies this engineer's own standing
                        // position around the building; with no cap or no limiter, the unit
                        // approaches the building itself.
                        if (this.combatEngineerStat.maxEngineersPerBuilding > 0 && newEffect != null)
                        {
                            unit.unitMovement.ApproachPosition(unit, newEffect.GetStandingPosition(unit));
                        }
                        else
                        {
                            unit.unitMovement.ApproachTarget(unit, this.currentTarget);
                        }

                        this.activeAttackType = ActiveAttackType.Repair;
                    }
                    else
                    {
                        // Only a target that was set for repair is cleared here; an enemy target
                        // held while already in Ranged mode is kept.
                        if (this.activeAttackType == ActiveAttackType.Repair)
                        {
                            this.currentTarget = null;
                        }

                        this.activeAttackType = ActiveAttackType.Ranged;
                    }

                    // The delay only adds up time and breaks, so no attack starts until
                    // firstAttackDelayDuration has passed; for example, with a 500 ms delay and
                    // 200 ms ticks the count reaches 600 on the third tick and attacks can start
                    // from the fourth.
                    if ((int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration > 0
                        && !this.firstAttackDelayComplete)
                    {
                        this.firstAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (this.firstAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration)
                        {
                            this.firstAttackDelayComplete = true;
                        }

                        break;
                    }

                    if (this.activeAttackType == ActiveAttackType.Ranged)
                    {
                        // A building just repaired to full is dropped as the current target when
                        // switching to Ranged mode. The building must not be shot, so a fresh
                        // enemy search is scheduled instead.
                        if (this.currentTarget == null || !this.currentTarget.Alive || this.currentTarget == this.repairTarget)
                        {
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                            this.currentAttackPhase = AttackPhase.WaitingForTarget;
                            break;
                        }

                        // A ranged attack needs the target inside attackRanges[1] and passing the
                        // verification predicate, and Stop must succeed too; if not, the check
                        // simply repeats on the next tick.
                        if (SpatialPartition.ValidObjectInRadius(
                                unit.Position,
                                (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1],
                                this.currentTarget,
                                unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                        {
                            if (unit.unitMovement.Stop(unit))
                            {
                                this.AttackStarted(unit);

                                // Seeding with this tick's elapsed time counts the starting tick
                                // toward durationUntilDamage.
                                this.currentAttackElapsedMilliseconds = elapsedMilliseconds;
                                this.currentAttackPhase = AttackPhase.StartingAttack;
                            }
                        }
                        else if (!this.optionalTargetSearchScheduled)
                        {
                            // An out-of-range target triggers one optional search for something
                            // nearer; the flag stops further requests while it stays set.
                            this.optionalTargetSearchScheduled = true;
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit);
                        }
                    }
                    else
                    {
                        long distance = 0;
                        // currentTarget is the occupied point here, because FindRepairTarget
                        // yields nothing else while occupying, and the distance is taken to this
                        // engineer's assigned slot on it instead of to the building.
                        if (this.capturePointUnitEffect.occupyingPoint)
                        {
                            CapturePointEffect capturePointEffect = this.currentTarget.GetAlwaysUpdateEffect<CapturePointEffect>();
                            distance = SpatialPartition.GetDnDStyleDistance(unit.Position - capturePointEffect.occupantPositions[this.capturePointUnitEffect.occupantId]);
                        }
                        else
                        {
                            distance = SpatialPartition.GetDistanceBetweenObjects(unit, this.currentTarget);
                        }

                        // Repair range is a strict less-than against attackRanges[0], so a
                        // distance exactly equal to the range keeps the unit approaching.
                        if (distance < (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[0])
                        {
                            if (unit.unitMovement.Stop(unit))
                            {
                                this.AttackStarted(unit);

                                this.currentAttackElapsedMilliseconds = elapsedMilliseconds;
                                this.currentAttackPhase = AttackPhase.StartingAttack;
                            }
                        }
                    }

                    break;
                case AttackPhase.StartingAttack:
                    this.currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if (this.currentAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).durationUntilDamage)
                    {
                        this.AttackLaunched(unit);

                        this.currentAttackPhase = AttackPhase.FinishingAttack;
                    }

                    break;
                case AttackPhase.FinishingAttack:
                    this.currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if (this.currentAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).attackDuration)
                    {
                        this.AttackFinished(unit);

                        // Going back to ApproachingTarget instead of to a target search lets the
                        // next tick run FindRepairTarget again and either repeat on the same
                        // target or change mode.
                        this.currentAttackPhase = AttackPhase.ApproachingTarget;
                        this.currentAttackElapsedMilliseconds = 0;
                    }

                    break;
            }
        }

        /// <summary>
        /// Only drives visuals: repair plays the Base attack and ranged plays the Projectile
        /// attack, both aimed at currentTarget.
        /// </summary>
        protected override void AttackStarted(Unit unit)
        {
            if (this.activeAttackType == ActiveAttackType.Repair)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted((int)AttackType.Base, this.currentTarget.unitVisualizer);
            }
            else
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted((int)AttackType.Projectile, this.currentTarget.unitVisualizer);
            }
        }

        protected override void AttackLaunched(Unit unit)
        {
            // Repair is applied only while currentTarget still equals repairTarget; in every other
            // case the projectile branch runs.
            if (this.activeAttackType == ActiveAttackType.Repair && this.currentTarget == this.repairTarget)
            {
                unit.unitDamage.ApplyDamage((int)AttackType.Base, unit, this.currentTarget);
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget((int)AttackType.Base, this.currentTarget.unitVisualizer);
            }
            else
            {
                // The projectile starts at the unit's position and moves at projectileVelocity,
                // and the hit visual is triggered here at launch time.
                unit.gameSimulationContext.projectileFactory.SpawnProjectile(
                    (int)AttackType.Projectile,
                    unit,
                    this.currentTarget,
                    (long)unit.unitStatsModifier.projectileStat.projectileVelocity,
                    unit.Position);

                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget((int)AttackType.Projectile, this.currentTarget.unitVisualizer);
            }
        }

        /// <summary>
        /// Only sets repairTarget. An engineer occupying a capture point considers just that point,
        /// while a free engineer checks the tower pair for its playerIndex and then capture points.
        /// </summary>
        private void FindRepairTarget(Unit unit)
        {
            if (this.capturePointUnitEffect == null)
            {
                this.capturePointUnitEffect = unit.GetUnitEffect<CapturePointUnitEffect>();
                this.capturePointUnitEffect.canReplace = false;
            }

            if (this.capturePointUnitEffect.occupyingPoint)
            {
                // If currentTarget already is the point, repairTarget is cleared and canBeReplaced
                // goes back to true; a damaged point that is not yet the target becomes the repair
                // target and pins this occupant.
                if (this.currentTarget != this.capturePointUnitEffect.currentTargetPoint)
                {
                    // A life or armor fraction below 1000 counts as damaged, here and in the tower
                    // and capture point checks below.
                    if (this.capturePointUnitEffect.currentTargetPoint.unitLife.currentLifeFraction < 1000L
                        || this.capturePointUnitEffect.currentTargetPoint.unitLife.currentArmorFraction < 1000L)
                    {
                        this.repairTarget = this.capturePointUnitEffect.currentTargetPoint;

                        // This occupant is the one that cannot be replaced
                        this.capturePointUnitEffect.canBeReplaced = false;
                        return;
                    }
                }

                this.repairTarget = null;
                this.capturePointUnitEffect.canBeReplaced = true;
            }
            else
            {
                // This list is used to select towers primarily by life
                //   the hasn't been lost, then it tries to pick one that
                //   has been lost
                List<Unit> towersWithMissingArmor = new List<Unit>();
                // Index 0 checks the fore tower and index 1 the back tower, which gives the fore
                // tower priority in both the life pass and the armor pass.
                for (int i = 0; i < 2; ++i)
                {
                    Unit towerToCheck = null;
                    if (i == 0)
                    {
                        // Player index 0 uses the red towers; any other index uses the blue ones.
                        towerToCheck = unit.playerIndex == 0 ?
                            unit.gameSimulationContext.redForeTowerUnit : unit.gameSimulationContext.blueForeTowerUnit;
                    }
                    else
                    {
                        towerToCheck = unit.playerIndex == 0 ?
                            unit.gameSimulationContext.redBackTowerUnit : unit.gameSimulationContext.blueBackTowerUnit;
                    }

                    // A tower whose engineer cap is full is skipped just like a missing or dead
                    // one, so the search moves on to the next candidate.
                    if (towerToCheck == null || !towerToCheck.Alive || !this.BuildingCanBeTargeted(unit, towerToCheck))
                    {
                        continue;
                    }

                    // Missing life wins at once, so a fore tower missing only armor still loses to
                    // a back tower missing life.
                    if (towerToCheck.unitLife.currentLifeFraction < 1000L)
                    {
                        this.repairTarget = towerToCheck;
                        return;
                    }

                    // Can repair armor
                    if (towerToCheck.unitLife.currentArmorFraction < 1000L)
                    {
                        towersWithMissingArmor.Add(towerToCheck);
                    }
                }

                // Armor-only damage counts only when neither tower is missing life, and the fore
                // tower is first here because it was added first.
                if (towersWithMissingArmor.Count > 0)
                {
                    this.repairTarget = towersWithMissingArmor[0];
                    return;
                }

                // Only capture points in this list if their HP or Armor are damaged
                Unit closestPointWithMissingHP = null;
                // Starting at long.MaxValue lets any real candidate distance replace it.
                long distanceOfClosestPointWithMissingHP = long.MaxValue;

                List<Unit> pointsWithMissingHP = new List<Unit>();
                List<Unit> pointsWithMissingArmor = new List<Unit>();

                pointsWithMissingArmor.Clear();

                for (int i = 0; i < unit.gameSimulationContext.capturePoints.Count; i++)
                {
                    Unit capturePointUnit = unit.gameSimulationContext.capturePoints[i];
                    CapturePointEffect capturePointEffect = capturePointUnit.GetAlwaysUpdateEffect<CapturePointEffect>();

                    // Only points whose teamIndex equals the unit's playerIndex and that still
                    // have engineer room are kept; a point can be in both lists when life and
                    // armor are both down.
                    if (capturePointEffect.teamIndex != unit.playerIndex
                        || !this.BuildingCanBeTargeted(unit, capturePointUnit))
                    {
                        continue;
                    }

                    if (capturePointUnit.unitLife.currentLifeFraction < 1000L)
                    {
                        pointsWithMissingHP.Add(capturePointUnit);
                    }

                    if (capturePointUnit.unitLife.currentArmorFraction < 1000L)
                    {
                        pointsWithMissingArmor.Add(capturePointUnit);
                    }
                }

                // Choose nearest
                for (int i = 0; i < pointsWithMissingHP.Count; ++i)
                {
                    Unit point = pointsWithMissingHP[i];
                    // Squared distance keeps the same ordering as plain distance, and the strict
                    // less-than keeps the earlier entry of capturePoints on a tie.
                    long distance = SpatialPartition.GetSquareDistanceBetweenObjects(unit, point);
                    if (distance < distanceOfClosestPointWithMissingHP)
                    {
                        closestPointWithMissingHP = point;
                        distanceOfClosestPointWithMissingHP = distance;
                    }
                }

                // Armor-only points are checked only when no owned point is missing life, so a
                // distant point missing life beats a nearby one missing only armor.
                if (closestPointWithMissingHP == null)
                {
                    for (int i = 0; i < pointsWithMissingArmor.Count; ++i)
                    {
                        Unit point = pointsWithMissingArmor[i];
                        long distance = SpatialPartition.GetSquareDistanceBetweenObjects(unit, point);
                        if (distance < distanceOfClosestPointWithMissingHP)
                        {
                            closestPointWithMissingHP = point;
                            distanceOfClosestPointWithMissingHP = distance;
                        }
                    }
                }

                // Null when no tower or point qualified, which makes Attack fall back to Ranged
                // mode.
                this.repairTarget = closestPointWithMissingHP;
            }
        }

        /// <summary>
        /// Decides whether this engineer may pick the building. The first time a capped building is
        /// checked, it attaches a limiter effect sized to maxEngineersPerBuilding.
        /// </summary>
        private bool BuildingCanBeTargeted(Unit unit, Unit buildingUnit)
        {
            if (this.combatEngineerStat.maxEngineersPerBuilding <= 0)
            {
                // Don't limit engineers
                return true;
            }

            CombatEngineerLimiterEffect effect = buildingUnit.GetUnitEffect<CombatEngineerLimiterEffect>();
            if (effect == null)
            {
                effect = new CombatEngineerLimiterEffect();
                effect.playerIndex = unit.playerIndex;
                // The slot array is sized to the cap, one entry per allowed engineer.
                effect.engineers = new Unit[this.combatEngineerStat.maxEngineersPerBuilding];

                CapturePointEffect capturePointEffect = buildingUnit.GetAlwaysUpdateEffect<CapturePointEffect>();
                if (capturePointEffect != null)
                {
                    // Buildings that have no CapturePointEffect leave this field unset on the
                    // limiter.
                    effect.capturePointEffect = capturePointEffect;
                }

                // This effect only last as long as attacks are valid.
                buildingUnit.AddEffect(effect);
            }

            if (effect.ContainsEngineer(unit))
            {
                // This unit has this building set to its current target
                return true;
            }

            if (!effect.AtMaxCapacity())
            {
                // Engineers can be added here
                return true;
            }

            return false;
        }
    }
}
