/*
 * Delivers a grenadier's delayed area attack as its own frame handler. Initialize copies the
 * thrower's splash filter, damage values, radius and landing point, then registers with the
 * lockstep simulation. Each FrameEnd takes one frame of simulated milliseconds off the countdown.
 * Once it reaches zero, Explode damages every living unit the circle overlaps by its type, may
 * fear the survivors, and unregisters the handler.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A thrown grenade. It flies for grenadeTravelDuration, lies for grenadeFuseDuration, then
    /// bursts: every valid splash target within the grenade radius takes the grenadier's grenade
    /// damage (the secondary values of a MultiDamageStatModifier, else the base ones), and each
    /// troop hit is feared for grenadeFearDuration with a grenadeChanceToFear per mille chance.
    /// </summary>
    public class GrenadeFrameHandler : OverlapCircle, ILockstepFrameHandler
    {
        private GameSimulationContext gameSimulationContext;
        private Unit sourceUnit;
        private GrenadierStat grenadierStat;
        private System.Predicate<int> splashTargetPredicate;
        private long damage;
        private long damageVsBuilding;
        private long damageVsTitan;
        private long millisecondsUntilExplosion;

        public void Initialize(Unit sourceUnit, Vector2Fixed landingPosition)
        {
            this.sourceUnit = sourceUnit;
            gameSimulationContext = sourceUnit.gameSimulationContext;
            // The thrower's titanStat must be a GrenadierStat, because the countdown below and the
            // fear checks in Explode read it directly.
            grenadierStat = sourceUnit.unitStatsModifier.unitStats.titanStat as GrenadierStat;
            splashTargetPredicate = sourceUnit.unitStatsModifier.targetSearchStat.splashTargetPredicate;
            // centerPoint and shapeRadius are the OverlapCircle fields that the spatial partition
            // tests against when Explode passes this object as the search shape.
            centerPoint = landingPosition;
            // The damage is fixed when the grenade is thrown.
            MultiDamageStatModifier multiDamageStat = sourceUnit.unitStatsModifier.damageStat as MultiDamageStatModifier;
            if (multiDamageStat != null)
            {
                damage = sourceUnit.AdjustDamageDealt(multiDamageStat.secondaryDamage);
                damageVsBuilding = sourceUnit.AdjustDamageDealt(multiDamageStat.secondaryDamageVsBuilding);
                damageVsTitan = sourceUnit.AdjustDamageDealt(multiDamageStat.secondaryDamageVsTitan);
                shapeRadius = multiDamageStat.secondarySplashRadius;
            }
            else
            {
                DamageStatModifier damageStat = sourceUnit.unitStatsModifier.damageStat;
                damage = sourceUnit.AdjustDamageDealt(damageStat.damage);
                damageVsBuilding = sourceUnit.AdjustDamageDealt(damageStat.damageVsBuilding);
                damageVsTitan = sourceUnit.AdjustDamageDealt(damageStat.damageVsTitan);
                shapeRadius = damageStat.splashRadius;
            }
            // Travel and fuse make one countdown. For example, 600 ms of travel plus 400 ms of
            // fuse gives 1000 ms, and with frames of, say, 50 ms the blast happens on the 20th
            // FrameEnd.
            millisecondsUntilExplosion = grenadierStat.grenadeTravelDuration + grenadierStat.grenadeFuseDuration;
            gameSimulationContext.lockstepSimulation.AddFrameHandler(this);
        }

        public void FrameBegin()
        {
        }

        public void FrameEnd()
        {
            millisecondsUntilExplosion -= GameConstants.millisecondsOfSimulationTimePerFrame;
            // Testing for <= rather than == still fires a countdown that is not a whole number of
            // frames, on the first frame that passes zero. A total of zero or less explodes on the
            // first FrameEnd.
            if (millisecondsUntilExplosion <= 0)
            {
                Explode();
            }
        }

        private void Explode()
        {
            // Targets are gathered first, so damage, which may kill units, is dealt only after the
            // overlap search has finished.
            List<Unit> targets = new List<Unit>();
            foreach (ISpatialObject spatialObject in gameSimulationContext.spatialPartition.ListOverlappedObjects(this, splashTargetPredicate))
            {
                Unit target = spatialObject as Unit;
                if (target != null && target.Alive)
                {
                    targets.Add(target);
                }
            }
            for (int i = 0; i < targets.Count; i++)
            {
                Unit target = targets[i];
                long finalDamage = damage;
                // Building is checked before titan, so a unit flagged as both takes the building
                // value.
                if (target.unitStatsModifier.lifeStat.isBuilding)
                {
                    finalDamage = damageVsBuilding;
                }
                else if (target.unitStatsModifier.lifeStat.isTitan)
                {
                    finalDamage = damageVsTitan;
                }
                SimpleDamage.DealDamage(sourceUnit, target, finalDamage);
                // Only survivors that are neither buildings nor titans are rolled for. Because of
                // short-circuiting, the random stream is drawn only once the earlier tests pass,
                // so the target order and the order of these checks must match on every peer. The
                // roll is compared with a per mille chance: with rolls of 0 to 999, a chance of
                // 250 fears about one troop in four.
                if (target.Alive && !target.unitStatsModifier.lifeStat.isBuilding && !target.unitStatsModifier.lifeStat.isTitan && grenadierStat.grenadeFearDuration > 0
                    && gameSimulationContext.randomSystem.genrand_intToN(1000) < grenadierStat.grenadeChanceToFear)
                {
                    Fear(target);
                }
            }
            // Unregistering ends the grenade; without it the countdown would stay at or below zero
            // and the grenade would explode again every frame.
            gameSimulationContext.lockstepSimulation.RemoveFrameHandler(this);
        }

        private void Fear(Unit target)
        {
            // An existing fear is extended, never shortened. A target with 800 ms left that is hit
            // by a 500 ms fear keeps 800 ms, while one with 200 ms left is raised to 500 ms.
            FearEffect fearEffect = target.GetUnitEffect<FearEffect>();
            if (fearEffect == null)
            {
                fearEffect = new FearEffect();
                fearEffect.millisecondsTillEffectExpires = grenadierStat.grenadeFearDuration;
                target.AddEffect(fearEffect);
            }
            else if (grenadierStat.grenadeFearDuration > fearEffect.millisecondsTillEffectExpires)
            {
                fearEffect.millisecondsTillEffectExpires = grenadierStat.grenadeFearDuration;
            }
        }
    }
}
