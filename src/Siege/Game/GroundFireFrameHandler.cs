/*
 * Applies a lingering burn over a rotated rectangle. The caller fills in the public burn values
 * and durationRemaining before Initialize, which builds one shared BurningDamageEffect from them,
 * sets the rectangle search and registers with the lockstep simulation. Each FrameEnd collects the
 * living units in the strip that pass the thrower's splash filter and applies the burn to each. It
 * then takes one frame off durationRemaining and unregisters once that reaches zero.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A strip of burning ground left by a flame tank. Until durationRemaining runs out, every
    /// valid target standing in it is set alight (a BurningUnitEffect with the burn* values),
    /// or has its burn kept going.
    /// </summary>
    public class GroundFireFrameHandler : ILockstepFrameHandler
    {
        public long burnEffectDuration;
        public long burnTickDuration;
        public long burnDamagePerTick;
        public long burnDamagePerTickVsBuilding;
        public long burnDamagePerTickVsTitan;
        public long durationRemaining;

        private GameSimulationContext gameSimulationContext;
        private Unit sourceUnit;
        private System.Predicate<int> splashTargetPredicate;
        private readonly RectangleSearch rectangleSearch = new RectangleSearch();
        private BurningDamageEffect burningDamageEffect;
        private bool stripHasArea;

        public void Initialize(Unit sourceUnit, Vector2Fixed centerPoint, long length, long width, long heading)
        {
            this.sourceUnit = sourceUnit;
            gameSimulationContext = sourceUnit.gameSimulationContext;
            splashTargetPredicate = sourceUnit.unitStatsModifier.targetSearchStat.splashTargetPredicate;
            // A length or width of zero or less makes the strip hit nothing, though it still
            // counts down and unregisters.
            stripHasArea = length > 0 && width > 0;
            rectangleSearch.SetParameters(centerPoint, length, width, heading);
            // The effect copies the public burn fields as they are now, so changing those fields
            // after Initialize does not change the burn dealt.
            burningDamageEffect = new BurningDamageEffect
            {
                effectDuration = burnEffectDuration,
                tickDuration = burnTickDuration,
                damagePerTick = burnDamagePerTick,
                damagePerTickVsBuildings = burnDamagePerTickVsBuilding,
                damagePerTickVsTitans = burnDamagePerTickVsTitan
            };
            gameSimulationContext.lockstepSimulation.AddFrameHandler(this);
        }

        public void FrameBegin()
        {
        }

        public void FrameEnd()
        {
            // Units are collected before the burn is applied, so the burn runs only after the
            // spatial search has finished.
            List<Unit> burningUnits = new List<Unit>();
            if (stripHasArea)
            {
                foreach (ISpatialObject spatialObject in gameSimulationContext.spatialPartition.ListOverlappedObjects(rectangleSearch, splashTargetPredicate))
                {
                    Unit unit = spatialObject as Unit;
                    if (unit != null && unit.Alive)
                    {
                        burningUnits.Add(unit);
                    }
                }
            }
            for (int i = 0; i < burningUnits.Count; i++)
            {
                burningDamageEffect.ApplyDamageEffect(sourceUnit, burningUnits[i]);
            }
            // The countdown comes after the burn, so a strip with a durationRemaining of zero or
            // less still burns once before removing itself.
            durationRemaining -= GameConstants.millisecondsOfSimulationTimePerFrame;
            if (durationRemaining <= 0)
            {
                gameSimulationContext.lockstepSimulation.RemoveFrameHandler(this);
            }
        }
    }
}
