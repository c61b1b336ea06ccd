/*
 * Has two relay opponents finish a match between themselves, then checks that the logged-in client
 * lists the match among its featured replays. It then checks that the replay plays to its end and
 * that leaving returns to the menu.
 */
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Coordinators;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The replays of other players, from the menu of a client logged in to the server stand-in.
    /// </summary>
    [Collection("Engine")]
    public class ChallengeRunTests : IClassFixture<OnlineGame>
    {
        /// <summary>
        /// One fixture instance serves the class, and the final wait puts the client back at a menu
        /// ready for battle.
        /// </summary>
        readonly OnlineGame game;

        public ChallengeRunTests(OnlineGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// Two other players end a match on the relay; the client's replays list it under
        /// Featured, and Watch plays it.
        /// </summary>
        [Fact]
        public void FeaturedReplaysListAnotherPlayersBattleWhichCanBeWatched()
        {
            string matchGUID;
            // Each opponent logs in under its own device name, and the two join one match on the
            // relay.
            using (RelayOpponent first = new RelayOpponent(game, "challengetests-featured-0"))
            using (RelayOpponent second = new RelayOpponent(game, "challengetests-featured-1"))
            {
                first.Join();
                second.Join();
                // A confirmed command gives the second opponent a lockstep turn ID at which to
                // report a draw.
                NetworkMessage turn = second.WaitFor(NetworkMessage.MessageType.NotifyConfirmCommand);
                second.ReportEnd(turn.lockStepTurnID, WinningPlayer.Draw);
                second.WaitFor(NetworkMessage.MessageType.EndBattle);
                // The match GUID is read before the opponents are disposed when the block ends.
                matchGUID = second.matchGUID;
            }

            BattleScreenUI battleScreen = game.Pmc.mainMenu.battleScreen;
            battleScreen.OpenReplays();
            ReplayUI replays = battleScreen.replayPopup;
            // The wait ends only once loading is over and at least one replay is listed.
            OnlineGame.RunUntil(() => !replays.loadingIcon.activeSelf && replays.replayDisplayItems.Count > 0);
            // Single fails if this match appears in the list zero times or more than once.
            ReplayDisplayItem item = replays.replayDisplayItems.Single(i => i.header.matchGUID == matchGUID);
            Assert.Equal(replays.featuredContainer, item.transform.parent);
            Assert.False(replays.nofeaturedreplays.activeSelf);

            item.OnPressWatch();
            // Watching counts as played only when a replay coordinator's simulation reports the
            // game complete.
            OnlineGame.RunUntil(() => GameCoordinator.instance is ReplayGameCoordinator
                && GameCoordinator.instance.gameSimulationContext != null && GameCoordinator.instance.gameSimulationContext.gameComplete);
            GameCoordinator.instance.LeaveBattle();
            // The wait confirms the battle is torn down and the client can join another.
            OnlineGame.RunUntil(() => GameMaster.instance.ReadyToJoinBattle && GameCoordinator.instance == null);
        }
    }
}
