/*
 * Runs a commando's per-tick attack state machine, with a single explosive charge followed by SMG
 * attacks. Initialize puts the unit in stealth by dropping it to stealthMoveSpeed and saving the
 * regular speed. While hasExplosives is set, approach chooses Explosive mode. Launching the
 * explosive creates an ExplosivesFrameHandler, clears hasExplosives, restores the regular speed
 * and sends the unit away from the target. When the fuse time runs out, AttackFinished switches to
 * SMG, which then repeats Base attacks through the same starting and finishing phases.
 */
namespace Dalvodor.Siege.Game
{
    using Dalvodor.Lockstep.Math;
    using Dalvodor.Lockstep.SpatialSystem;
    using UnityEngine;

    public class CommandoAttack : BaseAttack
    {
        private enum ActiveAttackType
        {
            SMG,
            Explosive,
        }

        /// <summary>
        /// Chosen during approach from hasExplosives; the timing, launch and finish steps read it
        /// to choose index 1 (Explosive) or index 0 (SMG) of the multi-attack stats.
        /// </summary>
        private ActiveAttackType activeAttackType;
        public CommandoStat commandoStat { get; private set; }
        /// <summary>
        /// Set true in Initialize and cleared when the explosive is launched, so each commando gets
        /// a single explosive attack.
        /// </summary>
        public bool hasExplosives;

        OverlapCircle overlapCircle = new OverlapCircle();

        /// <summary>
        /// The speed from before stealth was applied; AttackLaunched restores it when the explosive
        /// goes off.
        /// </summary>
        private long regularMoveSpeed;


        public override void Initialize(Unit unit)
        {
            commandoStat = unit.unitStatsModifier.unitStats.titanStat as CommandoStat;
            hasExplosives = true;
            regularMoveSpeed = (int)unit.unitStatsModifier.movementStat.movementSpeed;

            // The deceleration override and stealth speed stay until AttackLaunched sets off the
            // explosive and undoes both.
            unit.unitMovement.overrideDeceleration = true;
            unit.unitStatsModifier.movementStat.movementSpeed.SetNewBaseStat((int)commandoStat.stealthMoveSpeed);
            unit.unitMovement.SetCurrentSpeed(unit, (int)commandoStat.stealthMoveSpeed);
        }

        public override void Attack(Unit unit, long elapsedMilliseconds)
        {

            switch (this.currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    // Also waits while immobilization is only requested, not just while the unit
                    // is already immobilized.
                    if (unit.unitMovement.MovementState == MovementState.Immobilized ||
                        unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
                    {
                        // Zero deadzone
                        return;
                    }

                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                    this.currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;
                case AttackPhase.WaitingForTarget:
                    // NoOp
                    break;
                case AttackPhase.ApproachingTarget:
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

                    if (this.currentTarget == null || !this.currentTarget.Alive)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                        this.currentAttackPhase = AttackPhase.WaitingForTarget;
                        break;
                    }

                    // A capture point that is neutral (teamIndex -1) or already held by this
                    // unit's team is dropped in favor of a new search.
                    CapturePointEffect capturePointEffect = this.currentTarget.GetAlwaysUpdateEffect<CapturePointEffect>();
                    if (capturePointEffect != null)
                    {
                        if (capturePointEffect.teamIndex == -1
                            || capturePointEffect.teamIndex == unit.playerIndex)
                        {
                            unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                            this.currentAttackPhase = AttackPhase.WaitingForTarget;
                            break;
                        }
                    }

                    // The mode is set before the range check so AttackStarted and the later timing
                    // read Explosive; if the target is out of range or Stop fails, control falls
                    // through to the optional search below.
                    if (this.hasExplosives)
                    {
                        this.activeAttackType = CommandoAttack.ActiveAttackType.Explosive;
                        // The explosive check uses attackRanges[1] with splashTargetPredicate,
                        // while the SMG branch uses attackRanges[0] with
                        // targetVerificationPredicate.
                        if (SpatialPartition.ValidObjectInRadius(
                            unit.Position,
                            (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1],
                            this.currentTarget,
                            unit.unitStatsModifier.targetSearchStat.splashTargetPredicate))
                        {
                            if (unit.unitMovement.Stop(unit))
                            {
                                this.AttackStarted(unit);
                                this.currentAttackElapsedMilliseconds = elapsedMilliseconds;
                                this.currentAttackPhase = AttackPhase.StartingAttack;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (SpatialPartition.ValidObjectInRadius(
                            unit.Position,
                            (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[0],
                            this.currentTarget,
                            unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                        {
                            this.activeAttackType = CommandoAttack.ActiveAttackType.SMG;

                            if (unit.unitMovement.Stop(unit))
                            {
                                this.AttackStarted(unit);
                                this.currentAttackElapsedMilliseconds = elapsedMilliseconds;
                                this.currentAttackPhase = AttackPhase.StartingAttack;
                                break;
                            }
                        }
                    }

                    // Reached only when no attack started on this tick; a single optional search
                    // is requested while the flag stays set.
                    if (!this.optionalTargetSearchScheduled)
                    {
                        this.optionalTargetSearchScheduled = true;
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit);
                    }

                    break;
                case AttackPhase.StartingAttack:
                    this.currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    // Each mode waits for its own durationsUntilDamage entry: index 1 for
                    // Explosive, index 0 for SMG.
                    if (this.activeAttackType == ActiveAttackType.Explosive
                        && this.currentAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[1])
                    {
                        this.AttackLaunched(unit);

                        this.currentAttackPhase = AttackPhase.FinishingAttack;
                    }
                    else if (this.activeAttackType == ActiveAttackType.SMG
                        && this.currentAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[0])
                    {
                        this.AttackLaunched(unit);

                        this.currentAttackPhase = AttackPhase.FinishingAttack;
                    }

                    break;
                case AttackPhase.FinishingAttack:
                    this.currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if (this.activeAttackType == ActiveAttackType.Explosive)
                    {
                        // After launch the unit runs toward its escape point until
                        // explosiveRunDuration, is stopped each tick with the Special hit visual
                        // until explosiveFuseDuration, and then finishes; for example, with a run
                        // of 1500 and a fuse of 3000 ms, ticks from 1500 to 2999 take the stop
                        // branch.
                        if (this.currentAttackElapsedMilliseconds >= commandoStat.explosiveFuseDuration) {
                            this.AttackFinished(unit);
                            this.currentAttackPhase = AttackPhase.ApproachingTarget;
                            this.currentAttackElapsedMilliseconds = 0;

                            // Doesn't get interrupted
                            //  (Give it some time to explode when the unit is sufficiently far away
                            this.currentTarget = null;
                        }
                        else if (this.currentAttackElapsedMilliseconds >= commandoStat.explosiveRunDuration)
                        {
                            unit.unitMovement.Stop(unit);
                            if (unit != null && unit.unitVisualizer != null) {
                                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget((int)AttackType.Special, this.currentTarget.unitVisualizer);
                            }
                        }
                    }
                    else
                    {
                        if (this.currentAttackElapsedMilliseconds >= (int)(unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[0])
                        {
                            this.AttackFinished(unit);

                            this.currentAttackPhase = AttackPhase.ApproachingTarget;
                            this.currentAttackElapsedMilliseconds = 0;
                        }
                    }

                    break;
            }
        }

        protected override void AttackStarted(Unit unit)
        {
            if (this.activeAttackType == ActiveAttackType.SMG)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted((int)AttackType.Base, this.currentTarget.unitVisualizer);
            }
            else if(this.activeAttackType == ActiveAttackType.Explosive)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted((int)AttackType.Projectile, this.currentTarget.unitVisualizer);
            }
        }

        /// <summary>
        /// SMG damage lands right here, while the explosive branch gives the unit and target to a
        /// new ExplosivesFrameHandler instead of applying damage itself.
        /// </summary>
        protected override void AttackLaunched(Unit unit)
        {
            if (this.activeAttackType == ActiveAttackType.SMG)
            {
                unit.unitDamage.ApplyDamage((int)AttackType.Base, unit, this.currentTarget);

                if (unit != null && unit.unitVisualizer != null) {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget((int)AttackType.Base, this.currentTarget.unitVisualizer);
                }
            }
            else if (this.activeAttackType == ActiveAttackType.Explosive)
            {
                ExplosivesFrameHandler explosivesFrameHandler = new ExplosivesFrameHandler();
                explosivesFrameHandler.Initialize(unit, this.currentTarget);
                // Clearing this makes every later approach use SMG.
                this.hasExplosives = false;

                unit.unitMovement.overrideDeceleration = false;
                unit.unitStatsModifier.movementStat.movementSpeed.SetNewBaseStat((int)this.regularMoveSpeed);
                unit.unitMovement.SetCurrentSpeed(unit, (int)this.regularMoveSpeed);

                // The heading is taken from the target toward the unit, the reverse of
                // FlameTankAttack's call, so the escape point lies away from the target; the
                // heading divided by 1000 is the index the Trig tables take, and the point is
                // offset by 100000 along that direction.
                long targetHeading = Vector2Fixed.Heading(this.currentTarget.Position, unit.Position);
                int indexHeading = (int)(targetHeading / 1000L);
                Vector2Fixed escapePos = unit.Position + new Vector2Fixed(Trig.Sin(indexHeading), Trig.Cos(indexHeading)) * 100000L;

                unit.unitMovement.ApproachPosition(unit, escapePos);

                if (unit != null && unit.unitVisualizer != null) {
                    (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget((int)AttackType.Projectile, this.currentTarget.unitVisualizer);
                }
            }
        }

        protected override void AttackFinished(Unit unit)
        {
            // Explosive should change back to SMG after the attack
            if (this.activeAttackType == ActiveAttackType.Explosive)
            {
                this.activeAttackType = ActiveAttackType.SMG;

                // After the explosive, the unit is given a FindNearestEnemy targeter and
                // MoveToGround is called.
                unit.unitTarget = new FindNearestEnemy();
                unit.MoveToGround();
            }
        }

        /// <summary>
        /// An interruption during the explosive's finishing phase still runs AttackFinished, so the
        /// switch to SMG happens; any other interruption does nothing here.
        /// </summary>
        protected override void AttackInterrupted(Unit unit)
        {
            if (this.activeAttackType == ActiveAttackType.Explosive &&
                currentAttackPhase == AttackPhase.FinishingAttack)
            {
                this.AttackFinished(unit);
            }
        }

        /// <summary>
        /// Empty overrides, so these events trigger no action for this attack.
        /// </summary>
        public override void KilledEnemy(Unit unit, Unit enemyUnit)
        {
        }

        public override void HandleHealthChange(Unit unit)
        {
        }

        public override void UnitDied(Unit unit, Unit deadUnit)
        {
        }
    }
}
