using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The match clock. Each frame it moves the play zones and, from EndGameStartTime on, raises
    /// every unit's movement speed step by step until it reaches MaxEndGameSpeed (per mille) at
    /// TimeLimit. The battle ends by victory condition when a castle falls; at TimeLimit when one
    /// player leads on destruction points; in overtime at the first destruction that breaks the
    /// tie; and at TimeLimit + OvertimeTimeLimit in any case (a draw if still tied). The tutorial
    /// match has no time limit.
    /// </summary>
    public class GameTimeFrameHandler : ILockstepFrameHandler
    {
        private const int castleDestructionPoints = 3;

        private GameSimulationContext gameSimulationContext;
        private bool timeLimitOverridden;
        private long endGameSpeedIncrease;

        public void Initialize(GameSimulationContext gameSimulationContext)
        {
            this.gameSimulationContext = gameSimulationContext;
            gameSimulationContext.lockstepSimulation.AddFrameHandler(this);
        }

        public void OverrideGameTimeLimitForTutorial()
        {
            timeLimitOverridden = true;
        }

        /// <summary>
        /// Gives a unit entering play the end-game speed increase the units already on the field
        /// have.
        /// </summary>
        public void SetSpawnedUnitSpeed(Unit unit)
        {
            if (endGameSpeedIncrease != 0 && unit.unitStatsModifier.movementStat != null)
            {
                unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(endGameSpeedIncrease);
            }
        }

        public void FrameBegin()
        {
            gameSimulationContext.UpdateCurrentPlayZones();
            if (!timeLimitOverridden)
            {
                UpdateEndGameSpeed(GetElapsedMilliseconds());
            }
        }

        public void FrameEnd()
        {
            if (gameSimulationContext.gameComplete)
            {
                return;
            }
            int[] points = gameSimulationContext.playerDestructionPoints;
            if (points[0] >= castleDestructionPoints || points[1] >= castleDestructionPoints)
            {
                gameSimulationContext.EndGameSimulation(BattleCompletedReason.VictoryCondition);
                return;
            }
            if (timeLimitOverridden)
            {
                return;
            }
            MatchRuleset matchRuleset = gameSimulationContext.ruleset.MatchRuleset;
            long elapsedMilliseconds = GetElapsedMilliseconds();
            if (elapsedMilliseconds >= (long)matchRuleset.TimeLimit + matchRuleset.OvertimeTimeLimit
                || (elapsedMilliseconds >= matchRuleset.TimeLimit && points[0] != points[1]))
            {
                gameSimulationContext.EndGameSimulation(BattleCompletedReason.VictoryCondition);
            }
        }

        private long GetElapsedMilliseconds()
        {
            return gameSimulationContext.lockstepSimulation.SimulationFrame * GameConstants.millisecondsOfSimulationTimePerFrame;
        }

        private void UpdateEndGameSpeed(long elapsedMilliseconds)
        {
            MatchRuleset matchRuleset = gameSimulationContext.ruleset.MatchRuleset;
            long maximumIncrease = matchRuleset.MaxEndGameSpeed - GameConstants.statMultiplierScale;
            if (maximumIncrease <= 0 || elapsedMilliseconds < matchRuleset.EndGameStartTime)
            {
                return;
            }
            long rampDuration = matchRuleset.TimeLimit - matchRuleset.EndGameStartTime;
            long increase = maximumIncrease;
            if (rampDuration > 0 && elapsedMilliseconds < matchRuleset.TimeLimit)
            {
                // Whole seconds of the ramp, so the speed changes once a second.
                long elapsedRampSeconds = (elapsedMilliseconds - matchRuleset.EndGameStartTime) / 1000L;
                increase = maximumIncrease * elapsedRampSeconds * 1000L / rampDuration;
            }
            long change = increase - endGameSpeedIncrease;
            if (change == 0)
            {
                return;
            }
            endGameSpeedIncrease = increase;
            UnitTracker unitTracker = gameSimulationContext.unitTracker;
            for (int playerIndex = 0; playerIndex < GameConstants.playerCount; playerIndex++)
            {
                for (int i = 0; i < unitTracker.activePlayerUnits[playerIndex].Count; i++)
                {
                    Unit unit = unitTracker.activePlayerUnits[playerIndex][i];
                    if (unit.unitStatsModifier.movementStat != null)
                    {
                        unit.unitStatsModifier.movementStat.movementSpeed.AddMutiplier(change);
                    }
                }
            }
        }
    }
}
