using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Tests.Web;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Coordinators
{
    /// <summary>
    /// The battle modes with a coordinator of their own, started from GameMaster as the menus start
    /// them, in the battle scenes the start registers, beside the menu of a client logged in to the server stand-in. Each battle runs to its end
    /// and the player goes back to the menu.
    /// </summary>
    [Collection("Engine")]
    public class CoordinatorJobTests : IClassFixture<OnlineGame>, IDisposable
    {
        /// <summary>
        /// Ten minutes of battle at 50 frames a second: a timed battle ends within four, and the
        /// tutorial, which has no time limit, when a castle falls.
        /// </summary>
        const int battleFrames = 50 * 600;

        readonly OnlineGame game;

        public CoordinatorJobTests(OnlineGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// A battle a failed test left behind is left, so the next one starts from the menu.
        /// </summary>
        public void Dispose()
        {
            if (GameCoordinator.instance != null)
            {
                GameCoordinator.instance.LeaveBattle();
                OnlineGame.RunUntil(() => GameMaster.instance.ReadyToJoinBattle && GameCoordinator.instance == null);
            }
        }

        static bool Affordable(GameSimulationContext context, int cardId)
        {
            return context.cardFactory.GetCardManaCost(cardId, 0) <= context.manaManager.GetPlayerManaFloat(0) - context.manaManager.GetPlayerSpentManaFloat(0);
        }

        static Vector2Fixed EnemyCastle(GameSimulationContext context)
        {
            Vector2Fixed position = Vector2Fixed.Zero;
            context.lockstepSimulation.Process(sim =>
            {
                Unit unit = sim as Unit;
                if (unit != null && unit.playerIndex == 1 && unit.unitStatsModifier.unitStats.lifeStat.isCastle)
                {
                    position = unit.Position;
                }
            });
            return position;
        }

        /// <summary>
        /// Runs the battle to its end. A playing player plays each card of the hand at the enemy
        /// castle as soon as the mana allows, through the command path the HUD's cards take.
        /// </summary>
        static T RunUntilEnd<T>(bool play) where T : GameCoordinator
        {
            OnlineGame.RunUntil(() => GameCoordinator.instance is T && GameCoordinator.instance.gameSimulationContext != null);
            T coordinator = (T)GameCoordinator.instance;
            GameSimulationContext context = coordinator.gameSimulationContext;
            LocalCommandForwarder player = play ? new LocalCommandForwarder(context, 0, (MergedCommandQueue)context.commandQueue) : null;
            for (int frame = 0; frame < battleFrames && !context.gameComplete; frame++)
            {
                for (int slot = 0; play && context.gameRunning && slot < 3; slot++)
                {
                    int cardId = context.deckDealer.GetCardInSlot(0, slot);
                    if (cardId != 0 && Affordable(context, cardId))
                    {
                        player.PlayerActionPlayCard(slot, context.cardFactory.RestrictCardToPlayableBounds(cardId, 0, EnemyCastle(context)));
                    }
                }
                EngineLoop.Step();
            }
            Assert.True(context.gameComplete, "The battle did not end by frame " + context.lockstepSimulation.SimulationFrame + ", destruction points " + string.Join(":", context.playerDestructionPoints));
            return coordinator;
        }

        /// <summary>
        /// The result the end screen shows; then the player taps to go on and the menu comes back,
        /// with the list of the player's battles it asks the server for.
        /// </summary>
        EndGameUI.WinState LeaveAfterResult()
        {
            GameplayUI hud = game.Pmc.gameplayUI;
            OnlineGame.RunUntil(() => hud.GetComponentInChildren<EndGameUI>(true) != null && hud.GetComponentInChildren<EndGameUI>(true).gameObject.activeInHierarchy);
            EndGameUI.WinState result = hud.GetComponentInChildren<EndGameUI>(true).winState;
            int served = game.ServerLog.Length;
            hud.RestartGameClick();
            OnlineGame.RunUntil(() => GameMaster.instance.ReadyToJoinBattle && GameCoordinator.instance == null
                && game.ServerLog.IndexOf("getplayerbattleheaders", served, StringComparison.Ordinal) >= 0);
            EngineLoop.Step();
            EngineLoop.Step();
            return result;
        }

        [Fact]
        public void TrainerBattleAgainstTheBotRunsToItsEnd()
        {
            int mark = game.LogMark;
            GameMaster.instance.PlayTrainer(0);
            TrainerGameCoordinator coordinator = RunUntilEnd<TrainerGameCoordinator>(false);
            Assert.Null(coordinator.GetTutorialBot());
            Assert.Equal(BattleCompletedReason.VictoryCondition, coordinator.gameSimulationContext.gameCompletedReason);
            // The player plays no card, so the bot's troops take the destruction.
            Assert.Equal(WinningPlayer.Player1, coordinator.gameSimulationContext.winner);
            Assert.Equal(EndGameUI.WinState.Lose, LeaveAfterResult());
            Assert.DoesNotContain("Exception: ", game.LogSince(mark));
        }

        [Fact]
        public void TutorialBattleAgainstTheTutorialBotRunsToItsEnd()
        {
            int mark = game.LogMark;
            GameMaster.instance.PlayTutorial(0);
            TrainerGameCoordinator coordinator = RunUntilEnd<TrainerGameCoordinator>(true);
            Assert.NotNull(coordinator.GetTutorialBot());
            Assert.Equal(BattleCompletedReason.VictoryCondition, coordinator.gameSimulationContext.gameCompletedReason);
            // The tutorial has no time limit and halves the bot's structures: the player's cards take its castle.
            Assert.Equal(WinningPlayer.Player0, coordinator.gameSimulationContext.winner);
            Assert.Equal(EndGameUI.WinState.Win, LeaveAfterResult());
            Assert.DoesNotContain("Exception: ", game.LogSince(mark));
        }

        /// <summary>
        /// The player taps Battle; once the coordinator waits on the relay, the opponent joins and
        /// both play until the battle runs.
        /// </summary>
        BattleRelayGameCoordinator StartRelayBattle(RelayOpponent opponent)
        {
            GameMaster.instance.LoadBattleRelayScene(false, null);
            // The relay's StartGame can answer the identification within the same frame, so the
            // coordinator may already be preparing when a frame ends.
            OnlineGame.RunUntil(() => GameCoordinator.instance is BattleRelayGameCoordinator
                && ((BattleRelayGameCoordinator)GameCoordinator.instance).state >= BattleRelayGameCoordinator.CoordinatorState.WaitingForOpponent
                && ((BattleRelayGameCoordinator)GameCoordinator.instance).state <= BattleRelayGameCoordinator.CoordinatorState.ReadyForBattle);
            BattleRelayGameCoordinator coordinator = (BattleRelayGameCoordinator)GameCoordinator.instance;
            opponent.Join();
            OnlineGame.RunUntil(() => coordinator.gameSimulationContext != null && coordinator.gameSimulationContext.simulationManager.LockStepTurnID >= 5);
            Assert.Equal(BattleRelayGameCoordinator.CoordinatorState.Battling, coordinator.state);
            return coordinator;
        }

        [Fact]
        public void RelayBattleAgainstAnotherClientEndsWithTheRelaysResult()
        {
            int mark = game.LogMark;
            int victoryPoints = game.Player.PlayerProgress.VictoryPoints;
            using (RelayOpponent opponent = new RelayOpponent(game, "coordtests-relay"))
            {
                BattleRelayGameCoordinator coordinator = StartRelayBattle(opponent);

                // The opponent gives up: the relay settles the match with its report.
                int localIndex = 1 - opponent.index;
                opponent.ReportEnd(coordinator.gameSimulationContext.simulationManager.LockStepTurnID, localIndex == 0 ? WinningPlayer.Player0 : WinningPlayer.Player1);
                OnlineGame.RunUntil(() => coordinator.gameSimulationContext.gameComplete);
                Assert.True(coordinator.ClientWonBattle());
                Assert.Equal(EndGameUI.WinState.Win, LeaveAfterResult());
            }
            Assert.True(game.Player.PlayerProgress.VictoryPoints > victoryPoints);
            Assert.DoesNotContain("Exception: ", game.LogSince(mark));
        }

        /// <summary>
        /// The players' simulations part: the relay compares the hashes each sends for a turn, and
        /// the battle ends undecided for both.
        /// </summary>
        [Fact]
        public void RelayBattleWhoseHashesDifferEndsAsBadState()
        {
            using (RelayOpponent opponent = new RelayOpponent(game, "coordtests-hash"))
            {
                BattleRelayGameCoordinator coordinator = StartRelayBattle(opponent);
                for (int turn = 0; turn < 100; turn++)
                {
                    opponent.Send(new NetworkMessage { messageType = NetworkMessage.MessageType.HashValueCommand, playerIndex = opponent.index, lockStepTurnID = turn, simulationHashValue = 1 });
                }
                OnlineGame.RunUntil(() => coordinator.gameSimulationContext.gameComplete);

                Assert.Equal(BattleCompletedReason.BadState, coordinator.gameSimulationContext.gameCompletedReason);
                Assert.Equal(WinningPlayer.Draw, coordinator.gameSimulationContext.winner);
                Assert.Equal(EndGameUI.WinState.Draw, LeaveAfterResult());
            }
        }

        /// <summary>
        /// A short match on the server's relay between two other players, in which the second
        /// plays its cheapest troop and then reports a draw; the server keeps its log.
        /// </summary>
        BattleLog RelayedMatchLog()
        {
            using (RelayOpponent first = new RelayOpponent(game, "coordtests-replay-0"))
            using (RelayOpponent second = new RelayOpponent(game, "coordtests-replay-1"))
            {
                first.Join();
                second.Join();
                NetworkMessage turn = second.WaitFor(NetworkMessage.MessageType.NotifyConfirmCommand);
                while (turn.lockStepTurnID < 10)
                {
                    turn = second.WaitFor(NetworkMessage.MessageType.NotifyConfirmCommand);
                }
                second.Send(new NetworkMessage
                {
                    messageType = NetworkMessage.MessageType.RequestConfirmCommand,
                    playerAction = new GameAction { actionType = ActionType.PlayCard, actionNumber = second.profile.ActiveDeck.TroopCards.Select(c => c.CardId).OrderBy(c => GameMaster.instance.BattleRuleset.GetCardRule(c).ManaCost).First(), actionId = 1, targetSimulationFrame = (turn.lockStepTurnID + 2) * 8 }
                });
                // The end comes two turns after the one the relay put the card in, however far
                // behind the relay this reader runs, so the logged end covers the card.
                while (turn.command.gameActions.Count == 0)
                {
                    turn = second.WaitFor(NetworkMessage.MessageType.NotifyConfirmCommand);
                }
                int played = turn.lockStepTurnID;
                while (turn.lockStepTurnID < played + 2)
                {
                    turn = second.WaitFor(NetworkMessage.MessageType.NotifyConfirmCommand);
                }
                second.ReportEnd(turn.lockStepTurnID, WinningPlayer.Draw);
                second.WaitFor(NetworkMessage.MessageType.EndBattle);
                BattleLog log = JsonConvert.DeserializeObject<BattleLog>(game.Get("api/getbattlelog/" + second.matchGUID));
                Assert.Single(log.lockstepFrameActions);
                return log;
            }
        }

        [Fact]
        public void ReplayOfARelayedMatchPlaysToTheLoggedEnd()
        {
            int mark = game.LogMark;
            BattleLog log = RelayedMatchLog();

            GameMaster.instance.PlayReplay(log.header.matchGUID, 0);
            ReplayGameCoordinator coordinator = RunUntilEnd<ReplayGameCoordinator>(false);

            Assert.Equal(log.lastSimulationFrame + 1, coordinator.gameSimulationContext.lockstepSimulation.SimulationFrame);
            Assert.Equal(log.header.completionReason, coordinator.gameSimulationContext.gameCompletedReason);
            // The logged card was played for the player it was logged for (the relay seats the
            // second opponent either side): that player paid for it.
            int payer = log.lockstepFrameActions[0].frameActions[0].playerId;
            Assert.True(coordinator.gameSimulationContext.manaManager.GetPlayerManaFloat(payer) < coordinator.gameSimulationContext.manaManager.GetPlayerManaFloat(1 - payer));
            Assert.Equal(EndGameUI.WinState.Draw, LeaveAfterResult());
            Assert.DoesNotContain("Exception: ", game.LogSince(mark));
        }

        /// <summary>
        /// A battle on the test's own relay, joined with a token the client already holds: the
        /// relay takes the connection, starts the battle with the player as player 0 and returns
        /// its end of the connection.
        /// </summary>
        RelayOpponent StartBattleOnOwnRelay(TcpListener listener)
        {
            GameMaster.instance.LoadBattleRelayScene(false, new BattleTokenPayload { battleToken = "token", relayAddress = "127.0.0.1", relayPort = ((IPEndPoint)listener.LocalEndpoint).Port });
            RelayOpponent relay = Accept(listener);
            Assert.Equal(-1, relay.WaitFor(NetworkMessage.MessageType.Identification).playerIndex);
            string profile = JsonConvert.SerializeObject(game.Player.GetPlayerProfile(GameMaster.instance.MetaRuleset));
            relay.Send(new NetworkMessage
            {
                messageType = NetworkMessage.MessageType.StartGame,
                gameSeed = 7,
                playerIndex = 0,
                player0Identification = profile,
                player1Identification = profile,
                playerAddress = JsonConvert.SerializeObject(new BattleHeader { matchGUID = "match", matchBracket = "tier1" })
            });
            relay.WaitFor(NetworkMessage.MessageType.StartGame);
            relay.Send(new NetworkMessage { messageType = NetworkMessage.MessageType.StartBattle });
            return relay;
        }

        static RelayOpponent Accept(TcpListener listener)
        {
            Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
            OnlineGame.RunUntil(() => accepted.IsCompleted);
            return new RelayOpponent(accepted.Result);
        }

        static void SendTurns(RelayOpponent relay, params int[] turns)
        {
            foreach (int turn in turns)
            {
                relay.Send(new NetworkMessage { messageType = NetworkMessage.MessageType.NotifyConfirmCommand, lockStepTurnID = turn, command = new ComboCommand() });
            }
        }

        static void RunUntilTurn(int turn)
        {
            BattleRelayGameCoordinator coordinator = (BattleRelayGameCoordinator)GameCoordinator.instance;
            OnlineGame.RunUntil(() => coordinator.gameSimulationContext != null && coordinator.gameSimulationContext.simulationManager.LockStepTurnID >= turn);
        }

        /// <summary>
        /// Turns reach the simulation once each and in turn order, whatever order the relay's
        /// messages come in: a turn sent again, or one older than the last played, is dropped and
        /// a turn that comes early waits for the one before it.
        /// </summary>
        [Fact]
        public void RelayTurnsRepeatedOrOutOfOrderArePlayedOnceInOrder()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (RelayOpponent relay = StartBattleOnOwnRelay(listener))
            {
                SendTurns(relay, 0, 1, 2, 3, 3, 5, 4, 6, 2, 7, 8, 9);
                RunUntilTurn(10);
                for (int frame = 0; frame < 100; frame++)
                {
                    EngineLoop.Step();
                }

                BattleRelayGameCoordinator coordinator = (BattleRelayGameCoordinator)GameCoordinator.instance;
                Assert.Equal(10, coordinator.gameSimulationContext.simulationManager.LockStepTurnID);
                Assert.Equal(10, coordinator.battleRelayConnector.receivedTurnCount);
                Assert.True(coordinator.gameSimulationContext.gameRunning);
            }
            listener.Stop();
        }

        /// <summary>
        /// A connection lost in battle is made again: the player identifies with its index and the
        /// next turn it needs, plays on from the turns the relay sends then, and catches up at once
        /// to the turn the relay names.
        /// </summary>
        [Fact]
        public void RelayBattleReconnectsAndCatchesUp()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BattleRelayGameCoordinator coordinator;
            using (RelayOpponent relay = StartBattleOnOwnRelay(listener))
            {
                SendTurns(relay, 0, 1, 2, 3, 4);
                RunUntilTurn(5);
                coordinator = (BattleRelayGameCoordinator)GameCoordinator.instance;
            }
            OnlineGame.RunUntil(() => coordinator.state == BattleRelayGameCoordinator.CoordinatorState.ReconnectingToRelay);

            using (RelayOpponent relay = Accept(listener))
            {
                NetworkMessage identification = relay.WaitFor(NetworkMessage.MessageType.Identification);
                Assert.Equal(0, identification.playerIndex);
                Assert.Equal(5, identification.lockStepTurnID);
                Assert.Equal(BattleRelayGameCoordinator.CoordinatorState.Battling, coordinator.state);

                SendTurns(relay, Enumerable.Range(5, 40).ToArray());
                relay.Send(new NetworkMessage { messageType = NetworkMessage.MessageType.CatchUpQuickly, lockStepTurnID = 45 });
                OnlineGame.RunUntil(() => coordinator.battleRelayConnector.receivedTurnCount == 45);
                // 40 turns are 16 s of battle; caught up, they take a few frames.
                for (int frame = 0; frame < 10; frame++)
                {
                    EngineLoop.Step();
                }
                Assert.Equal(45, coordinator.gameSimulationContext.simulationManager.LockStepTurnID);
            }
            listener.Stop();
        }
    }
}
