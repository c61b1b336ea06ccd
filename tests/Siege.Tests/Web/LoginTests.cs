/*
 * Checks the fixture's state after boot: the player is logged in with a session token and profile
 * id, the rulesets and challenges are loaded, the store holds six daily deals, and no exception
 * text appears in the log.
 */
using Dalvodor.Siege.Game;
using Xunit;

namespace Siege.Tests.Web
{
    [Collection("Engine")]
    public class LoginTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public LoginTests(OnlineGame game)
        {
            this.game = game;
        }

        [Fact]
        public void BootLogsInLoadsTheRulesAndBuildsTheMenu()
        {
            Assert.Equal(LoginState.LoggedIn, game.Pmc.loginState);
            Assert.False(string.IsNullOrEmpty(game.Pmc.sessionToken));
            Assert.NotNull(game.Player.PublicProfileID);
            Assert.NotNull(GameMaster.instance.MetaRuleset);
            Assert.NotNull(GameMaster.instance.BattleRuleset);
            Assert.NotNull(GameMaster.instance.CurrentChallenges);
            Assert.Equal(6, game.Player.StoreContents.DailyDeals.Count);
            Assert.DoesNotContain("Exception: ", game.Log);
        }
    }
}
