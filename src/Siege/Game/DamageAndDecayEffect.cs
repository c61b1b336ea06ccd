/*
 * Every tickDuration the owning unit hits each non-building, non-spell-immune unit within its
 * splash radius, slows it, and pays for each hit with unresistable damage to itself. Titans cost a
 * different decay and get a different slow. Adding and removing the effect set up nothing.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    public class DamageAndDecayEffect : IUnitEffect
    {
        public long tickDuration;
        public long decayPerTick;
        public long decayPerTickTitan;
        public long slowDuration;
        public int moveSpeedMultiplierDecrease;
        public int moveSpeedDecreaseTitan;

        public long distanceFromCenter;
        public long spellRadius;

        private long accumulatedTickMilliseconds;
        private OverlapCircle overlapCircle = new OverlapCircle();
        public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
        {
            accumulatedTickMilliseconds += elapsedMilliseconds;
            if (accumulatedTickMilliseconds >= tickDuration)
            {
                // Subtracting keeps any remainder; at most one tick is processed per update.
                accumulatedTickMilliseconds -= tickDuration;

                overlapCircle.centerPoint = unit.Position;
                overlapCircle.shapeRadius = (long)unit.unitStatsModifier.damageStat.splashRadius;

                // Targets are filtered by the unit's own verification predicate, around its
                // current position.
                var objs = unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);
                foreach (Unit targetUnit in objs)
                {
                    if (targetUnit.unitStatsModifier.lifeStat.isSpellImmune)
                    {
                        continue;
                    }

                    if (targetUnit.unitStatsModifier.lifeStat.isBuilding == false)
                    {
                        SimpleDamage.ApplyDamageBasedOnTargetType(unit, targetUnit);

                        if (targetUnit.unitStatsModifier.lifeStat.isTitan)
                        {
                            // The decay hits the source unit once per damaged target, so more
                            // targets drain it faster.
                            unit.unitLife.TakeUnresistableDamage(unit, decayPerTickTitan);
                        }
                        else
                        {
                            unit.unitLife.TakeUnresistableDamage(unit, decayPerTick);
                        }

                        int moveDecrease = targetUnit.unitStatsModifier.lifeStat.isTitan
                            ? moveSpeedDecreaseTitan
                            : moveSpeedMultiplierDecrease;
                        // An existing slow only has its duration reset; its multiplier stays as it
                        // was, even if this hit would use a different value.
                        SlowMovementEffect slowEffect = targetUnit.GetUnitEffect<SlowMovementEffect>();
                        if (slowEffect == null)
                        {
                            slowEffect = new SlowMovementEffect();
                            slowEffect.millisecondsTillEffectExpires = slowDuration;
                            slowEffect.moveSpeedMultiplierDecrease = moveDecrease;
                            targetUnit.AddEffect(slowEffect);
                        }
                        else
                        {
                            slowEffect.millisecondsTillEffectExpires = slowDuration;
                        }
                    }
                }
            }
            return true;
        }

        public void EffectAdded(Unit unit)
        {
        }

        public void EffectRemoved(Unit unit)
        {
        }
    }
}
