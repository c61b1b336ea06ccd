/*
 * Makes a unit wander for a limited time: it cannot attack, is marked as retreating and heads to a
 * new random battlefield point every second. In the last stopDuration milliseconds it stops
 * picking points, hides its visual and steps along the heading to its home base by half its
 * deceleration distance; if the remaining time rises above stopDuration again, wandering and the
 * visual resume. Removal stops seeking and movement and restores the attack verb.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class ConfusionUnitEffect : TimeLimitedEffect
    {
        public long stopDuration = 1000; //if less than duration, it will drag unit back to spawn position
        protected IUnitAttack confusionAttack;
        public IUnitEffectVisualizer visualizer;

        private bool stopping = false;
        /// <summary>
        /// Counts down to the next random seek point; reset to 1000 each time one is picked.
        /// </summary>
        private long millisecondsTillNextTarget;

        public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            millisecondsTillNextTarget -= elapsedMilliseconds;
            // New points are picked only while not stopping and with more than stopDuration left.
            if (millisecondsTillNextTarget <= 0 && !stopping && this.millisecondsTillEffectExpires > this.stopDuration)
            {
                //picking a new seek point on a base ms timer instead of every refresh loop
                millisecondsTillNextTarget = 1000;
                unit.SetSeekPoint(GetRandomBattleFieldPoint(unit), 100);
            }

            if (!stopping && this.millisecondsTillEffectExpires <= this.stopDuration)
            {
                //last second in the confusion engage the recall
                stopping = true;
                if (visualizer != null)
                {
                    visualizer.RemoveEffect();
                    visualizer = null;
                }
                // The heading is divided by 1000 before the Trig lookups that build the step.
                int angle = (int)(Vector2Fixed.Heading(unit.Position, unit.GetHomeBase().Position) / 1000L);

                Vector2Fixed targetPosition = unit.Position + new Vector2Fixed(Trig.Sin(angle), Trig.Cos(angle)) * ((int)unit.unitStatsModifier.movementStat.decelerationDistance / 2);
                unit.unitMovement.ApproachPosition(unit, targetPosition);
            }

            // Remaining time back above stopDuration restarts wandering, resets the speed and
            // brings the visual back.
            if (stopping && this.millisecondsTillEffectExpires > this.stopDuration)
            {
                stopping = false;
                millisecondsTillNextTarget = 1000;
                unit.SetSeekPoint(GetRandomBattleFieldPoint(unit), 100);
                unit.unitMovement.SetCurrentSpeed(unit, (int)unit.unitStatsModifier.movementStat.movementSpeed);
                if (visualizer == null)
                {
                    visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Confusion, unit);
                }
            }

            return base.UpdateEffect(unit, elapsedMilliseconds);
        }
        public override void EffectAdded(Unit unit)
        {
            unit.SetSeekPoint(GetRandomBattleFieldPoint(unit), 100);
            millisecondsTillNextTarget = 1000;

            unit.unitMovement.SetCurrentSpeed(unit, (int)unit.unitStatsModifier.movementStat.movementSpeed);

            unit.unitAttack.InterruptAttacks(unit);
            // The NoAttack instance is kept so the same verb can be reverted on removal.
            confusionAttack = new NoAttack();
            unit.OverwriteAttackVerb(confusionAttack);

            unit.unitAttack.retreating = true;

            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Confusion, unit);
        }

        public override void EffectRemoved(Unit unit)
        {
            unit.StopSeeking();
            unit.unitMovement.Stop(unit);
            unit.RevertAttackVerb(confusionAttack);

            if (visualizer != null)
            {
                visualizer.RemoveEffect();
            }
        }

        private Vector2Fixed GetRandomBattleFieldPoint(Unit unit)
        {
            // Each coordinate is drawn up to twice the bound and shifted down by the bound,
            // centring the point on zero.
            long x = unit.gameSimulationContext.randomSystem.genrand_intToN((int)(GameConstants.unitBounds.X * 2)) - GameConstants.unitBounds.X;
            long z = unit.gameSimulationContext.randomSystem.genrand_intToN((int)(GameConstants.unitBounds.Y * 2)) - GameConstants.unitBounds.Y;

            return new Vector2Fixed(x, z);
        }
    }
}
