/*
 * Raises the maximum health of a player's fighting units while the bonus lasts and removes it when
 * the bonus ends. OnUnitSpawn adds the rule's multiplier and refills the unit. OnKingdomBonusEnd
 * walks every simulant, removes the same multiplier from this player's qualifying units and pulls
 * back any life above the lowered maximum.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    using ILockstepFrameHandler = Dalvodor.Lockstep.Simulation.ILockstepFrameHandler;
    using ILockstepSimulant = Dalvodor.Lockstep.Simulation.ILockstepSimulant;
    using KingdomId = Dalvodor.Siege.SharedDataDefinitions.KingdomId;
    using KingdomRule = Dalvodor.Siege.SharedDataDefinitions.KingdomRule;
    using SimulationContext = Dalvodor.Lockstep.Simulation.SimulationContext;

    public class HealthBoostKingdomBonus : KingdomBonusFrameHandler
    {
        private int healthMultiplierIncrease;

        public override void Initialize(GameSimulationContext context, KingdomId kingdomId, int playerIndex)
        {
            base.Initialize(context, kingdomId, playerIndex);
            this.healthMultiplierIncrease = kingdomRule.Stats["healthMultiplierIncrease"];
        }

        public override void OnFrameBegin()
        {
        }

        public override void OnKingdomBonusEnd()
        {
            context.lockstepSimulation.Process(simulant =>
            {
                Unit u = simulant as Unit;
                // The filter skips the castle, towers, units without life data and objects with no
                // team bit. Unlike OnUnitSpawn, it also requires the unit to belong to this
                // player.
                if (u != null && u.unitStatsModifier.unitStats.unitId != context.ruleset.MatchRuleset.CastleUnit 
                              && !u.unitStatsModifier.unitStats.lifeStat.isTower 
                              && u.unitStatsModifier.unitStats.playerIndex == playerIndex
                              && u.unitStatsModifier.lifeStat != null
                              && u.unitLife != null
                              && (u.objectFlags & (int)GameConstants.ObjectFlags.TeamMask) != 0)
                {
                    u.unitStatsModifier.lifeStat.maxHealth.SubtractMultiplier(healthMultiplierIncrease);

                    // HealToMaxHealth is called only when current life now exceeds the reduced
                    // maximum; a unit already below it keeps its current life.
                    if ((long)u.unitStatsModifier.lifeStat.maxHealth < u.unitLife.currentLife)
                    {
                        u.unitLife.HealToMaxHealth(u);
                    }
                }
            });
        }

        public override void OnUnitSpawn(Unit unit)
        {
            // There is no player check here, because the base class decides which units reach this
            // method. DestructibleObject is excluded here as well as the castle and towers.
            if (unit.unitStatsModifier.unitStats.unitId != context.ruleset.MatchRuleset.CastleUnit
                && unit.unitStatsModifier.unitStats.unitId != context.ruleset.MatchRuleset.DestructibleObject
                && !unit.unitStatsModifier.unitStats.lifeStat.isTower
                && unit.unitStatsModifier.lifeStat != null
                && unit.unitLife != null
                && (unit.objectFlags & (int)GameConstants.ObjectFlags.TeamMask) != 0)
            {
                unit.unitStatsModifier.lifeStat.maxHealth.AddMutiplier(healthMultiplierIncrease);
                unit.unitLife.HealToMaxHealth(unit);
            }
        }
    }
}
