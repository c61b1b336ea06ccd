/*
 * Plays one bot-against-bot battle and checks its end, its replay and its ruleset check. BotGame's
 * constructor builds a BattleLog with a fixed seed and a header of two profiles, then plays the
 * battle through GameReplayer.PlayBotVsBotGame, timing it and collecting every reported error.
 * xUnit's IClassFixture builds that BotGame once and passes the same instance to each test. The
 * tests only read it: the replay tests copy the log through JSON before changing or replaying it,
 * so no test depends on the order the tests run in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Tests.Rules;
using Xunit;

namespace Siege.Tests.Battle
{
    /// <summary>
    /// One bot-against-bot battle on the rules in data/, played once for the tests below.
    /// </summary>
    public sealed class BotGame
    {
        public readonly BattleRuleset rules = RulesData.Battle();
        public readonly BattleLog log;
        public readonly GameReplayer game = new GameReplayer();
        public readonly List<string> errors = new List<string>();
        public readonly long milliseconds;

        public BotGame()
        {
            log = new BattleLog
            {
                rulesetId = rules.RulesetVersion,
                gameSeed = 4242,
                lockstepFrameActions = new List<BattleLog.LockstepFrameActions>(),
                header = new BattleHeader
                {
                    matchTime = DateTime.UtcNow,
                    matchBracket = "bots",
                    matchGUID = Guid.NewGuid().ToString(),
                    players = RulesData.TwoProfiles()
                }
            };
            Stopwatch stopwatch = Stopwatch.StartNew();
            // The first test expects this call to fill log's frame actions with moves from both
            // players, and the replay tests play those actions back. Each error message is added
            // to errors.
            game.PlayBotVsBotGame(log, rules, false, errors.Add);
            // Only the battle itself is timed, not the log setup; the first test requires it to
            // finish in under 20000 ms.
            milliseconds = stopwatch.ElapsedMilliseconds;
        }

        public List<ulong> FrameHashes(GameReplayer replayer)
        {
            // Both BotGame and replays call this: equal lists from two replayers show the two runs
            // hashed alike on every frame.
            return ((GameSimulationManager)replayer.gameSimulationContext.simulationManager).simulationFrameHashes;
        }
    }

    public class BotGameTests : IClassFixture<BotGame>
    {
        private readonly BotGame bots;

        public BotGameTests(BotGame bots)
        {
            this.bots = bots;
        }

        [Fact]
        public void TwoBotsPlayABattleToItsEnd()
        {
            NetworkMessage.CompletionInfo completion = bots.game.completionInfo;
            MatchRuleset match = bots.rules.MatchRuleset;
            // Frames run times milliseconds per frame; with 50 ms frames, for example, 2400 frames
            // give 120000 ms.
            long playedMilliseconds = bots.game.lastSimulationFrame * GameConstants.millisecondsOfSimulationTimePerFrame;
            List<GameAction> actions = bots.log.lockstepFrameActions.SelectMany(turn => turn.frameActions).ToList();

            Assert.Empty(bots.errors);
            Assert.True(bots.milliseconds < 20000, "the bot game took " + bots.milliseconds + " ms");
            Assert.Equal(BattleCompletedReason.VictoryCondition, completion.completedReason);
            Assert.Contains(actions, action => action.playerId == 0);
            Assert.Contains(actions, action => action.playerId == 1);
            int[] points = completion.playerDestructionPoints;
            // Equal destruction points must be a draw, and a draw must end exactly when the time
            // limit plus overtime has run out.
            if (points[0] == points[1])
            {
                Assert.Equal(WinningPlayer.Draw, completion.winner);
                Assert.Equal(match.TimeLimit + match.OvertimeTimeLimit, playedMilliseconds);
            }
            else
            {
                Assert.Equal(points[0] > points[1] ? WinningPlayer.Player0 : WinningPlayer.Player1, completion.winner);
                // A winner needs either 3 points on its side or a battle that reached the regular
                // time limit; for example, 1 point against 0 is only accepted once
                // playedMilliseconds is at least TimeLimit.
                Assert.True(Math.Max(points[0], points[1]) == 3 || playedMilliseconds >= match.TimeLimit);
            }
        }

        [Fact]
        public void ReplayingTheLogGivesTheSameEndAndFrameHashes()
        {
            // The log goes through its ToString text and back, so the replay runs only on what
            // that text keeps.
            BattleLog stored = JsonConvert.DeserializeObject<BattleLog>(bots.log.ToString());
            GameReplayer replay = new GameReplayer();
            List<string> errors = new List<string>();

            Assert.True(replay.ReplayGame(stored, bots.rules, false, errors.Add));

            Assert.Empty(errors);
            // The two completion infos are compared as JSON, so every serialized field must match
            // even though CompletionInfo itself may not define equality.
            Assert.Equal(JsonConvert.SerializeObject(bots.game.completionInfo), JsonConvert.SerializeObject(replay.completionInfo));
            Assert.Equal(bots.game.lastSimulationFrame, replay.lastSimulationFrame);
            Assert.Equal(bots.FrameHashes(bots.game), bots.FrameHashes(replay));
        }

        [Fact]
        public void ALogOfAnotherRulesetVersionIsNotReplayed()
        {
            BattleLog stored = JsonConvert.DeserializeObject<BattleLog>(bots.log.ToString());
            // The "-old" suffix guarantees an id that differs from the ruleset's version.
            stored.rulesetId = bots.rules.RulesetVersion + "-old";
            List<string> errors = new List<string>();

            Assert.False(new GameReplayer().ReplayGame(stored, bots.rules, false, errors.Add));
            // The mismatch must be reported as exactly one error.
            Assert.Single(errors);
        }
    }
}
