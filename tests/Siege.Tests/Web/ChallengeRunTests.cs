using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The challenge progress screen and the replays of other players, from the menu of a client
    /// logged in to the server stand-in.
    /// </summary>
    [Collection("Engine")]
    public class ChallengeRunTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public ChallengeRunTests(OnlineGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// A new player taps the challenge and Join: the server refuses by the challenges' minimum
        /// level, and the screen says so and still offers the entry.
        /// </summary>
        [Fact]
        public void JoinRefusedByTheServerShowsItsReason()
        {
            ChallengesUI challenges = game.Pmc.mainMenu.challengeUI;
            challenges.OnChallengePress(0);
            ChallengeProgressUI progress = challenges.challengeProgressUI;
            Assert.True(progress.gameObject.activeSelf);
            Assert.True(progress.joinButton.activeSelf);

            progress.OnJoinPress();
            OnlineGame.RunUntil(() => progress.entryLabel.text.Length > 0);

            Assert.Equal("Challenges open at level 2", progress.entryLabel.text);
            Assert.True(progress.joinButton.activeSelf);
            Assert.False(progress.battleButton.activeSelf);
            Assert.Null(game.Player.ChallengeState.ChallengeId);
        }
    }
}
