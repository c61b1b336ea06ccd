/*
 * Runs one attack as a phase machine that Attack advances each tick by elapsedMilliseconds. Target
 * choices arrive separately, through TargetFound and OptionalTargetFound, after Attack schedules
 * searches with the unit's targetSearchLimiter. Both of those paths go through TakeTarget, which
 * accepts a target only while no wind-up or recovery is under way. InterruptAttacks and UnitDied
 * are the outside ways to reset the machine or drop the target. The protected hooks report each
 * step to the unit's visualizer when it implements IUnitAttackVisualizer.
 */
namespace Dalvodor.Siege.Game
{
    using Dalvodor.Lockstep.SpatialSystem;

    /// <summary>
    /// The single-target attack: ask the TargetSearchLimiter for a target, walk to it, stop
    /// within attackRange, wind up for durationUntilDamage, launch (AttackLaunched), and recover
    /// until attackDuration has passed, then go again at the same target while it lives. The
    /// durations come from the unit's SingleAttackStatModifier. Subclasses supply what a launch
    /// does and may replace any step.
    /// </summary>
    public abstract class BaseAttack : IUnitAttack
    {
        /// <summary>
        /// TakeTarget sets this and UnitDied clears it during approach. It may be null in
        /// ApproachingTarget, and the next Attack tick turns that into a fresh search.
        /// </summary>
        public Unit currentTarget { get; protected set; }
        public bool retreating { get; set; }
        public AttackPhase currentAttackPhase { get; protected set; }

        /// <summary>
        /// Counts from the start of the wind-up through the recovery without a reset at launch, so
        /// attackDuration is measured from the attack's start. Example: durationUntilDamage 300 and
        /// attackDuration 1000 launch at about 300 ms and finish at about 1000 ms.
        /// </summary>
        protected long currentAttackElapsedMilliseconds;
        /// <summary>
        /// Time spent in the one-off first-attack delay. Neither this nor firstAttackDelayComplete
        /// is reset here, not even by InterruptAttacks, so the delay runs once per attack object.
        /// </summary>
        protected long firstAttackElapsedMilliseconds;
        protected bool firstAttackDelayComplete;
        /// <summary>
        /// Keeps at most one optional search outstanding. It is set when one is scheduled and
        /// cleared when its result arrives or the attack is interrupted.
        /// </summary>
        protected bool optionalTargetSearchScheduled;
        /// <summary>
        /// Lets an attack begin while the unit is still moving.
        /// </summary>
        protected bool attackWithoutStopping;

        protected BaseAttack()
        {
            // Starting here makes the first Attack tick schedule a search.
            currentAttackPhase = AttackPhase.StartTargetSearch;
        }

        public virtual void Initialize(Unit unit)
        {
            // Read once, so Attack uses the value from when Initialize ran.
            attackWithoutStopping = unit.unitStatsModifier.unitStats.attackStat.attackWithoutStopping;
        }

        public virtual void Attack(Unit unit, long elapsedMilliseconds)
        {
            // The as cast gives null for another stat type. StartTargetSearch and WaitingForTarget
            // do not read it.
            SingleAttackStatModifier attackStat = unit.unitStatsModifier.attackStat as SingleAttackStatModifier;
            switch (currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    // An immobilized unit, or one about to become immobilized, schedules nothing
                    // and stays in this phase, so it tries again on every tick.
                    if (unit.unitMovement.MovementState == MovementState.Immobilized || unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
                    {
                        return;
                    }
                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                    // WaitingForTarget does nothing until TargetFound moves the phase on.
                    currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;
                case AttackPhase.WaitingForTarget:
                    break;
                case AttackPhase.ApproachingTarget:
                    // While the first-attack delay runs, the tick ends before any target check.
                    // Example: a 500 ms delay with 200 ms ticks completes on the third tick (600
                    // ms), and the range check first runs on the fourth.
                    if ((int)attackStat.firstAttackDelayDuration > 0 && !firstAttackDelayComplete)
                    {
                        firstAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (firstAttackElapsedMilliseconds >= (int)attackStat.firstAttackDelayDuration)
                        {
                            firstAttackDelayComplete = true;
                        }
                        return;
                    }
                    // A target that died, or was dropped by UnitDied, sends the unit back to
                    // waiting for a new search.
                    if (currentTarget == null || !currentTarget.Alive)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                        currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }
                    if (SpatialPartition.ValidObjectInRadius(unit.Position, (int)attackStat.attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                    {
                        // If the stop fails and attackWithoutStopping is off, the phase stays
                        // ApproachingTarget and the check repeats next tick.
                        bool stopped = unit.unitMovement.Stop(unit);
                        if (stopped || attackWithoutStopping)
                        {
                            AttackStarted(unit);
                            // Seeded with this tick's time, so the tick that began the attack
                            // counts toward durationUntilDamage.
                            currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    else if (!optionalTargetSearchScheduled)
                    {
                        // Out of range, one optional search at a time looks for something nearer.
                        // OptionalTargetFound clears the flag so another can follow.
                        optionalTargetSearchScheduled = true;
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
                    }
                    break;
                case AttackPhase.StartingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if (currentAttackElapsedMilliseconds >= (int)attackStat.durationUntilDamage)
                    {
                        // The phase moves on first, so a launch that finds its target gone can
                        // send the attack elsewhere.
                        currentAttackPhase = AttackPhase.FinishingAttack;
                        AttackLaunched(unit);
                    }
                    break;
                case AttackPhase.FinishingAttack:
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if (currentAttackElapsedMilliseconds >= (int)attackStat.attackDuration)
                    {
                        // Phase and counter are reset before AttackFinished runs, so a phase set
                        // in it stands. The next tick rechecks range against the same target.
                        currentAttackPhase = AttackPhase.ApproachingTarget;
                        currentAttackElapsedMilliseconds = 0;
                        AttackFinished(unit);
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes the search result unless an attack is under way, and heads for it when it is out
        /// of range. With nothing in search range the unit marches on the enemy castle; the
        /// optional searches on the way switch it to anything nearer.
        /// </summary>
        public virtual void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            TakeTarget(unit, targetUnit ?? unit.GetDefaultTarget());
        }

        /// <summary>
        /// A better target for a unit that already has one; finding none keeps the current one.
        /// </summary>
        public virtual void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
        {
            // Cleared even when nothing was found, so the next out-of-range tick can schedule
            // another search.
            optionalTargetSearchScheduled = false;
            if (targetUnit != null)
            {
                TakeTarget(unit, targetUnit);
            }
        }

        public virtual void InterruptAttacks(Unit unit)
        {
            // Only wind-up or recovery is reported as interrupted. Any phase goes back to
            // StartTargetSearch so the next tick searches again.
            if (currentAttackPhase == AttackPhase.StartingAttack || currentAttackPhase == AttackPhase.FinishingAttack)
            {
                AttackInterrupted(unit);
            }
            currentAttackPhase = AttackPhase.StartTargetSearch;
            currentAttackElapsedMilliseconds = 0;
            optionalTargetSearchScheduled = false;
        }

        public virtual void KilledEnemy(Unit unit, Unit enemyUnit)
        {
            IUnitAttackVisualizer attackVisualizer = unit.unitVisualizer as IUnitAttackVisualizer;
            if (attackVisualizer != null)
            {
                attackVisualizer.AttackKilledEnemy(enemyUnit.unitVisualizer);
            }
        }

        public virtual void UnitDied(Unit unit, Unit deadUnit)
        {
            // Outside ApproachingTarget the reference stays, so a wind-up or recovery goes on
            // against it. During approach the next tick sees null and searches again.
            if (deadUnit == currentTarget && currentAttackPhase == AttackPhase.ApproachingTarget)
            {
                currentTarget = null;
            }
        }

        public virtual void HandleHealthChange(Unit unit)
        {
        }

        protected virtual void AttackStarted(Unit unit)
        {
            IUnitAttackVisualizer attackVisualizer = unit.unitVisualizer as IUnitAttackVisualizer;
            if (attackVisualizer != null)
            {
                // currentTarget is non-null here, as Attack calls this only after its null and
                // range checks.
                attackVisualizer.AttackStarted(0, currentTarget.unitVisualizer);
            }
        }

        protected virtual void AttackLaunched(Unit unit)
        {
            unit.unitDamage.ApplyDamage(0, unit, currentTarget);
            IUnitAttackVisualizer attackVisualizer = unit.unitVisualizer as IUnitAttackVisualizer;
            if (attackVisualizer != null)
            {
                attackVisualizer.AttackHitTarget(0, currentTarget.unitVisualizer);
            }
        }

        protected virtual void AttackFinished(Unit unit)
        {
        }

        protected virtual void AttackInterrupted(Unit unit)
        {
            IUnitAttackVisualizer attackVisualizer = unit.unitVisualizer as IUnitAttackVisualizer;
            if (attackVisualizer != null)
            {
                attackVisualizer.AttackInterrupted(0);
            }
        }

        private void TakeTarget(Unit unit, Unit targetUnit)
        {
            // A result arriving during StartTargetSearch, StartingAttack or FinishingAttack is
            // dropped, so this method never retargets a wind-up or recovery.
            if (currentAttackPhase != AttackPhase.NotAttacking && currentAttackPhase != AttackPhase.WaitingForTarget && currentAttackPhase != AttackPhase.ApproachingTarget)
            {
                return;
            }
            currentTarget = targetUnit;
            currentAttackPhase = AttackPhase.ApproachingTarget;
            // With no target the phase is still ApproachingTarget, and the next Attack tick sees
            // null and schedules another search.
            if (currentTarget == null)
            {
                return;
            }
            AttackStatModifier attackStat = unit.unitStatsModifier.attackStat;
            // A target already in range gets no move order, and the next Attack tick stops the
            // unit and begins. With a null attackStat the unit always approaches.
            if (attackStat != null && SpatialPartition.ValidObjectInRadius(unit.Position, (int)attackStat.attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
            {
                return;
            }
            unit.unitMovement.ApproachTarget(unit, currentTarget);
        }
    }
}
