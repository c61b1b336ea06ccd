/*
 * Strengthens towers and the castle unit while the bonus lasts. OnUnitSpawn raises their three
 * damage stats by damageMultiplierIncrease, and every attack range plus the target search radius
 * by rangeMultiplierIncrease. OnKingdomBonusEnd subtracts the same multipliers from this player's
 * towers and castle. Other units are left untouched, and no work is done per frame.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    using ILockstepFrameHandler = Dalvodor.Lockstep.Simulation.ILockstepFrameHandler;
    using ILockstepSimulant = Dalvodor.Lockstep.Simulation.ILockstepSimulant;
    using KingdomId = Dalvodor.Siege.SharedDataDefinitions.KingdomId;
    using KingdomRule = Dalvodor.Siege.SharedDataDefinitions.KingdomRule;
    using SimulationContext = Dalvodor.Lockstep.Simulation.SimulationContext;

    public class TowerAttackBoostKingdomBonus : KingdomBonusFrameHandler
    {
        private int damageMultiplierIncrease;
        private int rangeMultiplierIncrease;

        public override void Initialize(GameSimulationContext context, KingdomId kingdomId, int playerIndex)
        {
            base.Initialize(context, kingdomId, playerIndex);
            this.damageMultiplierIncrease = kingdomRule.Stats["damageMultiplierIncrease"];
            this.rangeMultiplierIncrease = kingdomRule.Stats["rangeMultiplierIncrease"];
        }

        public override void OnFrameBegin()
        {
        }

        public override void OnKingdomBonusEnd()
        {
            context.lockstepSimulation.Process(simulant =>
            {
                Unit u = simulant as Unit;
                if (u != null)
                {
                    // Buildings are picked by the same tower-or-castle test as in OnUnitSpawn,
                    // then narrowed to this player. The multipliers are then subtracted from the
                    // same five stat groups that OnUnitSpawn adds to.
                    if (u.unitStatsModifier.unitStats.lifeStat.isTower || u.unitStatsModifier.unitStats.unitId == context.ruleset.MatchRuleset.CastleUnit)
                    {
                        if (u.unitStatsModifier.unitStats.playerIndex == playerIndex)
                        {
                            u.unitStatsModifier.damageStat.damage.SubtractMultiplier(damageMultiplierIncrease);
                            u.unitStatsModifier.damageStat.damageVsBuilding.SubtractMultiplier(damageMultiplierIncrease);
                            u.unitStatsModifier.damageStat.damageVsTitan.SubtractMultiplier(damageMultiplierIncrease);
                            MultipleAttackStatModifier multipleAttackStatModifier = u.unitStatsModifier.attackStat as MultipleAttackStatModifier;
                            // Each entry of attackRanges gets its own multiplier change, so a
                            // tower with several attacks has all of them shortened together.
                            foreach (var attackRange in multipleAttackStatModifier.attackRanges)
                            {
                                attackRange.SubtractMultiplier(rangeMultiplierIncrease);
                            }
                            u.unitStatsModifier.targetSearchStat.targetSearchRadius.SubtractMultiplier(rangeMultiplierIncrease);
                        }
                    }
                }
            });
        }

        public override void OnUnitSpawn(Unit unit)
        {
            if (unit.unitStatsModifier.unitStats.lifeStat.isTower || unit.unitStatsModifier.unitStats.unitId == context.ruleset.MatchRuleset.CastleUnit)
            {
                MultipleAttackStatModifier multipleAttackStatModifier = unit.unitStatsModifier.attackStat as MultipleAttackStatModifier;
                // Range and search radius share one multiplier, so a tower's search radius grows
                // with its attack ranges. damage, damageVsBuilding and damageVsTitan share the
                // other multiplier.
                foreach (var attackRange in multipleAttackStatModifier.attackRanges)
                {
                    attackRange.AddMutiplier(rangeMultiplierIncrease);
                }
                unit.unitStatsModifier.targetSearchStat.targetSearchRadius.AddMutiplier(rangeMultiplierIncrease);
                unit.unitStatsModifier.damageStat.damage.AddMutiplier(damageMultiplierIncrease);
                unit.unitStatsModifier.damageStat.damageVsBuilding.AddMutiplier(damageMultiplierIncrease);
                unit.unitStatsModifier.damageStat.damageVsTitan.AddMutiplier(damageMultiplierIncrease);
            }
        }
    }
}
