/*
 * Runs a grenadier's attack as a per-tick phase machine that mixes rifle shots with an occasional
 * grenade. Attack moves through target search, approach, wind-up and recovery using elapsed
 * milliseconds, and activeAttackType picks slot 0 (rifle) or slot 1 (grenade) of the multi-attack
 * range, damage-delay and duration arrays. ResetShotsUntilGrenade draws a random count of rifle
 * shots from grenadierStat's bounds; once that many rifle attacks have started, the next approach
 * switches to a grenade. AttackFinished and AttackInterrupted switch back to rifle. Initialize
 * must run before Attack because the grenade bounds and scatter radius come from grenadierStat.
 */
namespace Dalvodor.Siege.Game
{
    using Dalvodor.Lockstep.Math;
    using Dalvodor.Lockstep.SpatialSystem;

    public class GrenadierAttack : BaseAttack
    {
        /// <summary>
        /// Set in Initialize with an "as" cast, so it is null when the unit's titanStat is not a
        /// GrenadierStat; ResetShotsUntilGrenade and AttackLaunched dereference it.
        /// </summary>
        public GrenadierStat grenadierStat { get; private set; }
        /// <summary>
        /// The numeric values (Rifle 0, Grenade 1) are cast to int and passed to the visualizer as
        /// attack indices, matching the array slots used for range and timing.
        /// </summary>
        enum ActiveAttackType { Rifle, Grenade }
        /// <summary>
        /// Starts as Rifle, the enum's zero value, so the first attacks are rifle shots.
        /// </summary>
        ActiveAttackType activeAttackType;
        /// <summary>
        /// Counts rifle attacks that actually started (incremented in Attack), not approaches or
        /// launches.
        /// </summary>
        int shotsSinceLastGrenade;
        /// <summary>
        /// Random threshold; the switch to Grenade happens on the approach tick after
        /// shotsSinceLastGrenade reaches it.
        /// </summary>
        int shotsUntilNextGrenade;
        /// <summary>
        /// Impact point of the latest grenade, including random scatter; readable from outside,
        /// written only in AttackLaunched.
        /// </summary>
        public Vector2Fixed lastGrenadePos { get; private set; }

        public GrenadierAttack() 
        {
        }

        public override void Initialize(Unit unit)
        {
            grenadierStat = unit.unitStatsModifier.unitStats.titanStat as GrenadierStat;
            // Draws the first grenade threshold, so grenadierStat must already be set on the line
            // above.
            ResetShotsUntilGrenade(unit);
        }

        void ResetShotsUntilGrenade(Unit unit)
        {
            shotsSinceLastGrenade = 0;
            // Example: if the draw returns 4, four rifle attacks start before the following
            // approach turns into a grenade.
            shotsUntilNextGrenade = unit.gameSimulationContext.randomSystem.genrand_intOnInterval(grenadierStat.grenadeMinRifleShots, grenadierStat.grenadeMaxRifleShots);
        }

        public override void  Attack(Unit unit, long elapsedMilliseconds)
        {
            switch (currentAttackPhase)
            {
                case AttackPhase.StartTargetSearch:
                    // Checking the desired state as well avoids starting a search for a unit that
                    // is about to be immobilized; the phase stays StartTargetSearch, so the check
                    // repeats every tick.
                    if (unit.unitMovement.MovementState == MovementState.Immobilized || unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
                    {
                        return;
                    }
                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                    // WaitingForTarget does no work in this method, so the phase must be moved on
                    // from outside Attack.
                    currentAttackPhase = AttackPhase.WaitingForTarget;
                    break;
                case AttackPhase.WaitingForTarget:
                    break;
                case AttackPhase.ApproachingTarget:
                    // First-attack delay: time is only accumulated here and the tick returns, even
                    // on the tick the delay completes. Example: delay 500 with 200 ms ticks
                    // reaches 600 on the third tick, sets the flag and returns; range checks begin
                    // on the fourth tick.
                    if ((int)(unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration > 0 && !firstAttackDelayComplete)
                    {
                        firstAttackElapsedMilliseconds += elapsedMilliseconds;
                        if (firstAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as SingleAttackStatModifier).firstAttackDelayDuration))
                        {
                            firstAttackDelayComplete = true;
                        }
                        return;
                    }
                    // A lost or dead target sends the unit back to a full search instead of
                    // attacking.
                    if (currentTarget == null || !currentTarget.Alive)
                    {
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
                        currentAttackPhase = AttackPhase.WaitingForTarget;
                        return;
                    }
                    // The Rifle guard makes the threshold reset happen once per grenade; resetting
                    // right away means the rifle count for the next cycle starts at zero while the
                    // grenade is still pending.
                    if (activeAttackType == ActiveAttackType.Rifle && shotsSinceLastGrenade >= shotsUntilNextGrenade)
                    {
                        activeAttackType = ActiveAttackType.Grenade;
                        ResetShotsUntilGrenade(unit);
                    }
                    // The range is chosen after the switch above, so a pending grenade is
                    // approached with the grenade range from slot 1.
                    long attackRange = (int)((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[0]);
                    if (activeAttackType == ActiveAttackType.Grenade)
                    {
                        attackRange = (int)((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackRanges[1]);
                    }

                    if (SpatialPartition.ValidObjectInRadius(unit.Position, attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
                    {
                        // Stop is called on every in-range tick; attackWithoutStopping lets the
                        // attack begin even when Stop reports the unit has not halted.
                        bool stopped = unit.unitMovement.Stop(unit);

                        if (stopped || attackWithoutStopping)
                        {
                            if (activeAttackType == ActiveAttackType.Rifle)
                            {
                                // Only rifle attacks count, so a grenade never advances the count
                                // toward the next grenade.
                                shotsSinceLastGrenade++;
                            }
                            AttackStarted(unit);
                            // Seeding with this tick's elapsed time counts the start tick toward
                            // the wind-up.
                            currentAttackElapsedMilliseconds = elapsedMilliseconds;
                            currentAttackPhase = AttackPhase.StartingAttack;
                        }
                    }
                    else if (!optionalTargetSearchScheduled)
                    {
                        optionalTargetSearchScheduled = true;
                        // The flag keeps the optional search from being scheduled again on every
                        // out-of-range tick while one is pending.
                        unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
                    }
                    break;
                case AttackPhase.StartingAttack:
                    // Example: with durationsUntilDamage[1] of 300 and 100 ms ticks, the timer
                    // reads 100 at the start tick, 200 next and 300 on the one after, when the
                    // grenade launches.
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if (activeAttackType == ActiveAttackType.Grenade)
                    {
                        if (currentAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[1]))
                        {
                            AttackLaunched(unit);
                            currentAttackPhase = AttackPhase.FinishingAttack;
                        }
                    }
                    else if (currentAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).durationsUntilDamage[0]))
                    {
                        AttackLaunched(unit);
                        currentAttackPhase = AttackPhase.FinishingAttack;
                    }
                    break;
                case AttackPhase.FinishingAttack:
                    // The timer is not reset at launch, so attackDurations is measured from attack
                    // start; with a 300 ms launch and an 800 ms duration, recovery lasts 500 ms
                    // after launch.
                    currentAttackElapsedMilliseconds += elapsedMilliseconds;
                    if (activeAttackType == ActiveAttackType.Grenade)
                    {
                        if (currentAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[1]))
                        {
                            AttackFinished(unit);
                            currentAttackPhase = AttackPhase.ApproachingTarget;
                            // Zeroing here, and reseeding in ApproachingTarget, keeps each
                            // attack's timing independent of the previous one.
                            currentAttackElapsedMilliseconds = 0;
                        }
                    }
                    else if (currentAttackElapsedMilliseconds >= (int)((unit.unitStatsModifier.attackStat as MultipleAttackStatModifier).attackDurations[0]))
                    {
                        AttackFinished(unit);
                        currentAttackPhase = AttackPhase.ApproachingTarget;
                        currentAttackElapsedMilliseconds = 0;
                    }
                    break;
            }
        }
        protected override void AttackStarted(Unit unit)
        {
            // The visual index follows the attack type: 0 for rifle, 1 for grenade.
            if (activeAttackType == ActiveAttackType.Rifle)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted((int)ActiveAttackType.Rifle, currentTarget.unitVisualizer);
            }
            else
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackStarted((int)ActiveAttackType.Grenade, currentTarget.unitVisualizer);
            }
        }
        protected override void AttackLaunched(Unit unit)
        {
            // Rifle shots spawn projectile type 0 from the unit's position at the stat's
            // projectile velocity; grenades spawn no projectile and hand off to a
            // GrenadeFrameHandler instead.
            if (activeAttackType == ActiveAttackType.Rifle)
            {
                unit.gameSimulationContext.projectileFactory.SpawnProjectile(0, unit, currentTarget, (long)unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget((int)ActiveAttackType.Rifle, currentTarget.unitVisualizer);
            }
            else
            {
                // Aims at the target's edge facing the grenadier: target position plus the
                // unit-to-target direction times the target's radius. Example: target at (0,0)
                // with radius 50 and grenadier at (200,0) gives (50,0).
                lastGrenadePos = currentTarget.Position + (unit.Position - currentTarget.Position).Normalized * currentTarget.spRadius; 
                // Scatter is skipped when the radius is 0, so no random values are drawn in that
                // case.
                if (grenadierStat.grenadeOffsetRadius > 0)
                {
                    int grenadeOffsetRadius = unit.gameSimulationContext.randomSystem.genrand_intToN((int)grenadierStat.grenadeOffsetRadius);
                    int angleToSphere = unit.gameSimulationContext.randomSystem.genrand_intToN(360);
                    Vector2Fixed offsetGrenadePos = Vector2Fixed.Zero;
                    // The Trig result is multiplied by the radius and then divided by 1000.
                    // Example: a Cos value of 1000 with a drawn radius of 40 adds 40 to X.
                    offsetGrenadePos.X += (grenadeOffsetRadius * Trig.Cos(angleToSphere)) / 1000;
                    offsetGrenadePos.Y += (grenadeOffsetRadius * Trig.Sin(angleToSphere)) / 1000;
                    lastGrenadePos += offsetGrenadePos;
                }

                // The landing point is handed to a new GrenadeFrameHandler, initialized with the
                // unit and that point.
                GrenadeFrameHandler grenadeFrame = new GrenadeFrameHandler();
                grenadeFrame.Initialize(unit, lastGrenadePos);
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget((int)ActiveAttackType.Grenade, currentTarget.unitVisualizer);
            }
        }
        protected override void AttackFinished(Unit unit)
        {
            // Only a grenade changes state here: completing it returns the unit to rifle shots.
            if (activeAttackType == ActiveAttackType.Grenade)
            {
                activeAttackType = ActiveAttackType.Rifle;
            }
        }
        protected override void AttackInterrupted(Unit unit)
        {
            if (activeAttackType == ActiveAttackType.Rifle)
            {
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted((int)ActiveAttackType.Rifle);
            }
            else
            {
                // In FinishingAttack the grenade has already launched, so it is treated as spent.
                // If it is interrupted before launch, Grenade stays active and the next attack
                // retries it.
                if (currentAttackPhase == AttackPhase.FinishingAttack)
                {
                    activeAttackType = ActiveAttackType.Rifle;
                }
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackInterrupted((int)ActiveAttackType.Grenade);
            }
        }
        /// <summary>
        /// No reaction to kills, deaths or health changes for this attack.
        /// </summary>
        public override void KilledEnemy(Unit unit, Unit enemyUnit)
        {
        }

        public override void UnitDied(Unit unit, Unit deadUnit)
        {
        }

        public override void HandleHealthChange(Unit unit)
        {
        }
    }
}
