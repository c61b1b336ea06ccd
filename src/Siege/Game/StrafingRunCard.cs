using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A spell that applies a strafing run.
    /// </summary>
    public class StrafingRunCard : Spell
    {
        /// <summary>
        /// Finds the units around the current wave center on each damage tick.
        /// </summary>
        private RadiusSpellTargetingHandler targetingHandler = new RadiusSpellTargetingHandler();
        
        /// <summary>
        /// The vector that the wave will propagate along.
        /// </summary>
        public Vector2Fixed moveVector;

        /// <summary>
        /// The number of waves left for this spell to play.
        /// </summary>
        private int wavesRemaining;

        /// <summary>
        /// The current angle of attack. Basically, each wave a different orientation along this angle
        /// is selected.
        /// </summary>
        private int attackAngle;

        /// <summary>
        /// The place the wave has reached its midpoint. This is where wave targets will be computed
        /// from.
        /// </summary>
        private Vector2Fixed centerPoint;

        /// <summary>
        /// Used to iteratively collect time between damaging ticks.
        /// </summary>
        private long accumulatedTickMilliseconds;

        /// <summary>
        /// Half the expected distance covered by the wave in the basic time frame.
        /// </summary>
        private long halfTotalMoveDist;


        public override void Initialize(
            GameSimulationContext gameSimulationContext,
            int playerIndex, Vector2Fixed position,
            CardStat cardStats)
        {
            // The stats must be a StrafingRunCardStat. Both casts assume it, and a null cast would
            // throw when used.
            RadiusSpellCardStat radiusSpellCardStat = cardStats as RadiusSpellCardStat;

            base.Initialize(gameSimulationContext, playerIndex, position, cardStats);

            this.visualization = gameSimulationContext.spellVisualizerFactory.CreateVisualizer(radiusSpellCardStat.spellId, this);

            //The first angle is going to be a public, shared attribute.
            StrafingRunCardStat typedCardStat = cardStats as StrafingRunCardStat;
            int angleOffset = 0;
            // A maxAngleOffset of 0 or less means the first wave keeps the base angle.
            if (typedCardStat.maxAngleOffset > 0)
            {
                int maxAngleLimitedToCone = typedCardStat.maxAngleOffset;
                if (typedCardStat.maxAngleOffset > 180)
                {
                    //Don't allow an offset greater than 180 degrees.
                    maxAngleLimitedToCone = 180;
                }

                //The max is twice the allowed offset. This lets us subtract the max off to get the +- range of the offset angle.
                angleOffset = gameSimulationContext.randomSystem.genrand_intToN(maxAngleLimitedToCone * 2);
                // genrand_intToN(2m) minus m gives an offset in the range -m to +m. For example, m
                // = 30 gives -30 to 30.
                angleOffset -= maxAngleLimitedToCone;
            }
            // The stat angle is stored times 1000, so 90000 becomes 90 degrees.
            this.attackAngle = (typedCardStat.attackAngle / 1000) + angleOffset;
            // A single wrap is enough only while the offset stays within 180. An angle of exactly
            // 360 is left as it is.
            if (attackAngle > 360)
            {
                attackAngle -= 360;
            }

            if (attackAngle < 0)
            {
                attackAngle += 360;
            }
            this.moveVector = Vector2Fixed.Zero;

            this.moveVector.X = Trig.Cos(this.attackAngle);
            this.moveVector.Y = Trig.Sin(this.attackAngle);
                        
            //The objective is to determine where the center point must be so that after this.wavesRemaining iterations, we'd end up
            //at the right spot. Since we go half the range forward and half back, we can just do *-0.5f on the move vector and 
            //find that middle point.
            this.halfTotalMoveDist = (typedCardStat.waveSpeed * typedCardStat.waveDuration) / 1000 / 2;
            // The center starts half a sweep behind the target point, so a full wave ends half a
            // sweep past it.
            this.centerPoint = position + -this.moveVector * this.halfTotalMoveDist;
        }

        public override void CleanupReferences(IList<ILockstepSimulant> others)
        {
        }

        public override void RemovedFromSimulation()
        {
            visualization = null;
        }

        public override void SimulationUpdate(long elapsedMilliseconds)
        {
            StrafingRunCardStat typedCardStat = cardStats as StrafingRunCardStat;

            // One wave cycle is waveDuration plus waveSpacingDuration. When it ends, the next wave
            // starts from a new center.
            if (this.accumulatedMilliseconds >= typedCardStat.waveDuration + typedCardStat.waveSpacingDuration)
            {
                this.accumulatedMilliseconds = 0;
                this.accumulatedTickMilliseconds = 0;
                wavesRemaining--;
                int angleOffset = 0;
                // secondaryAngleOffset must be above 0 here. There is no guard like the one for
                // maxAngleOffset.
                angleOffset = gameSimulationContext.randomSystem.genrand_intToN(typedCardStat.secondaryAngleOffset * 2);
                angleOffset -= typedCardStat.secondaryAngleOffset;
                // Each new wave is offset from the base angle, not from the previous wave, so
                // waves don't drift.
                int tempAngle = this.attackAngle + angleOffset;
                if (tempAngle > 360)
                {
                    tempAngle -= 360;
                }

                if (tempAngle < 0)
                {
                    tempAngle += 360;
                }

                this.moveVector = Vector2Fixed.Zero;
                this.moveVector.X = Trig.Cos(tempAngle);
                this.moveVector.Y = Trig.Sin(tempAngle);
                this.centerPoint = position + -this.moveVector * this.halfTotalMoveDist;

                // The last wave skips the effect restart because the card is removed just below.
                if (wavesRemaining > 0)
                {
                    this.visualization.InitializeFieldEffect(this.cardStats, this.position);
                }
            }
            else if (this.accumulatedMilliseconds <= typedCardStat.waveDuration)
            {
                // elapsedMilliseconds is multiplied in without dividing by 1000, which differs
                // from the scale used in halfTotalMoveDist.
                centerPoint += moveVector * (long)typedCardStat.waveSpeed * elapsedMilliseconds;
                this.accumulatedTickMilliseconds += elapsedMilliseconds;
                
                // At most one tick fires per update. Leftover time carries over through the
                // subtraction.
                if (this.accumulatedTickMilliseconds >= typedCardStat.waveTickDuration)
                {
                    IEnumerable<Unit> hits = targetingHandler.GetInitialTargets(this.gameSimulationContext, centerPoint, this.cardStats);
                    DamageUnitsInRadius(hits, typedCardStat.damage, typedCardStat.titanDamage, typedCardStat.damageVsBuilding);
                    this.accumulatedTickMilliseconds -= typedCardStat.waveTickDuration;
                }
            }

            // Checked every update so the spell leaves the simulation in the same step its last
            // wave ends.
            if (this.wavesRemaining <= 0)
            {
                this.visualization.RemoveFieldEffectNow();
                this.gameSimulationContext.lockstepSimulation.RemoveSimulant(this);
            }
        }
        
        public override void CardStart()
        {
            base.CardStart();
            // Set here and not in Initialize, so the wave count starts only when the card starts.
            this.wavesRemaining = (this.cardStats as StrafingRunCardStat).numberOfWaves;
            this.visualization.InitializeFieldEffect(this.cardStats, position);
        }


        private void DamageUnitsInRadius(IEnumerable<Unit> hits, int damage, int damageVsTitan, int damageVsBuilding)
        {
            foreach(Unit unit in hits)
            {
                long damageTotal = damage;
                // A titan building takes the larger of the titan and building damage.
                if (unit.unitStatsModifier.lifeStat.isBuilding == true && unit.unitStatsModifier.lifeStat.isTitan == true)
                {
                    damageTotal = Math.Max(damageVsTitan, damageVsBuilding);
                } else if (unit.unitStatsModifier.lifeStat.isBuilding == true) {
                    damageTotal = damageVsBuilding;
                } else if (unit.unitStatsModifier.lifeStat.isTitan == true) {
                    damageTotal = damageVsTitan;
                }

                unit.unitLife.TakeDamage(unit, damageTotal);
            }
        }
    }
}
