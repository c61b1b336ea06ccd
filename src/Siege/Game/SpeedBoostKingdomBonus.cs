/*
 * Scales the movement speed of units that have a movement stat by the rule's
 * speedMultiplierIncrease while the bonus lasts. When the bonus ends, it removes the same
 * multiplier from this player's units.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    using ILockstepFrameHandler = Dalvodor.Lockstep.Simulation.ILockstepFrameHandler;
    using ILockstepSimulant = Dalvodor.Lockstep.Simulation.ILockstepSimulant;
    using KingdomId = Dalvodor.Siege.SharedDataDefinitions.KingdomId;
    using KingdomRule = Dalvodor.Siege.SharedDataDefinitions.KingdomRule;
    using SimulationContext = Dalvodor.Lockstep.Simulation.SimulationContext;

    public class SpeedBoostKingdomBonus : KingdomBonusFrameHandler
    {
        private int speedMultiplierIncrease;

        public override void Initialize(GameSimulationContext context, KingdomId kingdomId, int playerIndex)
        {
            base.Initialize(context, kingdomId, playerIndex);
            this.speedMultiplierIncrease = kingdomRule.Stats["speedMultiplierIncrease"];
        }

        public override void OnFrameBegin()
        {
        }

        public override void OnKingdomBonusEnd()
        {
            context.lockstepSimulation.Process(simulant =>
            {
                Unit u = simulant as Unit;
                // The end pass is limited to this player's units with a movement stat. OnUnitSpawn
                // checks only for the movement stat and leaves the choice of player to its caller.
                if(u != null && u.unitStatsModifier.unitStats.playerIndex == playerIndex
                             && u.unitStatsModifier.movementStat != null && u.unitStatsModifier.movementStat != null)
                {
                    u.unitStatsModifier.movementStat.movementSpeed.SubtractMultiplier(speedMultiplierIncrease);
                }
            });
        }

        public override void OnUnitSpawn(Unit unit)
        {
            if (unit.unitStatsModifier.movementStat != null)
            {
                unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(speedMultiplierIncrease);
            }
        }
    }
}
