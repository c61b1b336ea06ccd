/*
 * Replaces the tank's launch step with a flame line: each launch lays ground fire along a
 * rectangle toward the target and applies the tank's damage inside that same rectangle. The
 * geometry of the latest line is stored in publicly readable properties. If the target is gone at
 * launch time, the queued nextTarget takes over, or a new search is scheduled when it is not alive
 * either.
 */
namespace Dalvodor.Siege.Game
{
    using Dalvodor.Lockstep.Math;
    using Dalvodor.Lockstep.SpatialSystem;

    public class FlameTankAttack : TankProjectileAttack
    {
        public FlameTankStat flameTankStat { get; private set; }

        /// <summary>
        /// Center, length, width and heading of the latest flame line, set only by a launch that
        /// had a live target.
        /// </summary>
        public Vector2Fixed lastAttackCenterPoint { get; private set; }

        public long lastAttackLength { get; private set; }

        public long lastAttackWidth { get; private set; }

        public long lastAttackHeading { get; private set; }

        public override void Initialize(Unit unit)
        {
            base.Initialize(unit);

            flameTankStat = unit.unitStatsModifier.unitStats.titanStat as FlameTankStat;
        }

        protected override void AttackLaunched(Unit unit)
        {
            // A dead or missing target gets no flame on this launch; nextTarget is promoted if it
            // is alive, otherwise a full search is scheduled, and forceNoFacing is cleared in both
            // cases.
            if (this.currentTarget == null || !this.currentTarget.Alive)
            {
                if (this.nextTarget != null && this.nextTarget.Alive)
                {
                    this.currentTarget = this.nextTarget;
                    this.nextTarget = null;
                    this.currentAttackPhase = AttackPhase.ApproachingTarget;
                }
                else
                {
                    unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit);
                    this.currentAttackPhase = AttackPhase.WaitingForTarget;
                }

                unit.unitMovement.forceNoFacing = false;
            }
            else
            {
                // Create the Ground Fire entity
                long heading = Vector2Fixed.Heading(unit.Position, this.currentTarget.Position);
                int indexHeading = (int)(heading / 1000L);
                long lineLength = (long)(unit.unitStatsModifier.damageStat as LineDamageStatModifier).lineLength;
                // Subtracting the radius, together with the center offset below, makes the line
                // run from the tank's edge out to the full lineLength from its center.
                lineLength -= unit.spRadius;
                long lineWidth = (long)(unit.unitStatsModifier.damageStat as LineDamageStatModifier).lineWidth;
                // The center sits half the trimmed length plus the radius out. For example,
                // with a length of 1000 and a radius of 200, the trimmed length is 800 and the
                // center is 400 + 200 = 600 from the tank.
                long centerOffset = (lineLength / 2L + unit.spRadius);
                Vector2Fixed centerPoint = unit.Position + new Vector2Fixed(Trig.Sin(indexHeading), Trig.Cos(indexHeading)) * centerOffset;

                this.lastAttackCenterPoint = centerPoint;
                this.lastAttackLength = lineLength;
                this.lastAttackWidth = lineWidth;
                this.lastAttackHeading = heading;

                // The ground fire copies the burn settings before Initialize gets the same
                // rectangle that is then set on FlameTankDamage for the direct hit, so the burn
                // area and the direct damage cover the same ground.
                GroundFireFrameHandler groundFire = new GroundFireFrameHandler();
                groundFire.burnEffectDuration = flameTankStat.burnEffectDuration;
                groundFire.burnTickDuration = flameTankStat.burnTickDuration;
                groundFire.burnDamagePerTick = flameTankStat.burnDamagePerTick;
                groundFire.burnDamagePerTickVsBuilding = flameTankStat.burnDamagePerTickVsBuildings;
                groundFire.burnDamagePerTickVsTitan = flameTankStat.burnDamagePerTickVsTitans;
                groundFire.durationRemaining = flameTankStat.groundFireDuration;
                groundFire.Initialize(unit, centerPoint, lineLength, lineWidth, heading);

                (unit.unitDamage as FlameTankDamage).SetRectangleSearchParameters(centerPoint, lineLength, lineWidth, heading);

                // Deal the damage from this specific flame
                unit.unitDamage.ApplyDamage((int)AttackType.Base, unit, this.currentTarget);
                (unit.unitVisualizer as IUnitAttackVisualizer).AttackHitTarget((int)AttackType.Base, this.currentTarget.unitVisualizer);

                // Find the next instance right away
                if (!this.optionalTargetSearchScheduled)
                {
                    this.optionalTargetSearchScheduled = true;
                    unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit);
                }
            }
        }
    }
}
