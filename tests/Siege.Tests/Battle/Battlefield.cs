using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Rules;

namespace Siege.Tests.Battle
{
    /// <summary>
    /// A battle set up as GameReplayer sets one up (the replayer stands in for the log, the
    /// messenger and the visualizer factories), driven 50 ms at a time through its
    /// GameSimulationManager with one lockstep command always queued.
    /// </summary>
    public sealed class Battlefield
    {
        public readonly GameSimulationContext context;
        public readonly GameSimulationManager manager;
        public bool completed;

        private List<GameAction> nextTurnActions = new List<GameAction>();
        private int nextActionId;

        public Battlefield(BattleRuleset rules)
        {
            GameReplayer headless = new GameReplayer();
            context = new GameSimulationContext
            {
                log = headless,
                unitVisualizerFactory = headless,
                projectileVisualizerFactory = headless,
                spellVisualizerFactory = headless,
                ruleset = rules,
                playerProfiles = RulesData.TwoProfiles()
            };
            context.InitializeSimulationContext(headless, 2, 0, 20261213u, () => completed = true, (player, emote) => { });
            context.CreateCastlesAndTowers();
            context.CreateDestructibles();
            manager = (GameSimulationManager)context.simulationManager;
            context.StartGame();
        }

        public long Frame
        {
            get { return context.lockstepSimulation.SimulationFrame; }
        }

        public long ElapsedMilliseconds
        {
            get { return Frame * GameConstants.millisecondsOfSimulationTimePerFrame; }
        }

        /// <summary>
        /// Sends a card with the next lockstep turn, aimed as far ahead as a client aims it.
        /// </summary>
        public void PlayCard(int playerIndex, int cardId, Vector2Fixed position)
        {
            nextActionId += 2;
            nextTurnActions.Add(new GameAction
            {
                playerId = playerIndex,
                actionType = ActionType.PlayCard,
                actionNumber = cardId,
                actionPositionX = position.X,
                actionPositionY = position.Y,
                actionId = nextActionId,
                targetSimulationFrame = (int)(Frame + context.gameActionFrameOffset)
            });
        }

        /// <summary>
        /// Runs frames until the given count has run or the battle is over.
        /// </summary>
        public void RunFrames(long frames)
        {
            long lastFrame = Frame + frames;
            while (Frame < lastFrame && !completed)
            {
                if (manager.CommandQueueLength == 0)
                {
                    manager.OtherPlayerSentCommand(new ComboCommand { gameActions = nextTurnActions }, 0, 0);
                    nextTurnActions = new List<GameAction>();
                }
                manager.ProcessElapsedTime(GameConstants.millisecondsOfSimulationTimePerFrame);
            }
        }

        public void RunSeconds(long seconds)
        {
            RunFrames(seconds * 1000L / GameConstants.millisecondsOfSimulationTimePerFrame);
        }
    }
}
