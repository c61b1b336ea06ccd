/*
 * Two tests drive the shared online game fixture through clan screens. The first founds a clan,
 * opens the leaderboard's clan tab, waits for a row bearing the clan's name, presses it, and
 * checks that the clan page shows that clan and the leaderboard is closed. The second founds a
 * clan on another session and renames that founder. This device's player then joins, and a kick
 * message is sent as the founder. After a relogin, the test checks the single kick notice and that
 * the news screen draws one item per inbox entry.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// A clan's row on the leaderboard, and a member kicked from a clan's member rows.
    /// </summary>
    [Collection("Engine")]
    public class ClanRowAndKickTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public ClanRowAndKickTests(OnlineGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// Read through game.Pmc on each access rather than cached, so it follows the fixture's
        /// current main menu.
        /// </summary>
        ClanUI ClanScreen { get { return game.Pmc.mainMenu.clanScreen; } }

        [Fact]
        public void ClanRowOnTheLeaderboardOpensThatClansPage()
        {
            Clan clan;
            // The returned founder session is not needed here; only the clan comes back through
            // out.
            game.FoundClan("row-clan", "row-clan", "_International", out clan);
            MainMenuUI menu = game.Pmc.mainMenu;
            LeaderboardUI leaderboard = menu.battleScreen.leaderboardUI;
            menu.battleScreen.OpenLeaderboard();
            leaderboard.OnTabPress((int)LeaderboardView.Clans);
            // RunUntil keeps stepping until a row with the clan's name appears, because the rows
            // are filled in after the tab press.
            OnlineGame.RunUntil(() => leaderboard.GetComponentsInChildren<LeaderboardEntryUI>().Any(row => row.nameLabel.text == clan.Name));
            leaderboard.GetComponentsInChildren<LeaderboardEntryUI>().First(row => row.nameLabel.text == clan.Name).OnEntryPress();
            // Checking the name as well as the panel being active tells this clan's page apart
            // from a panel left showing another clan.
            OnlineGame.RunUntil(() => ClanScreen.clanInfo.gameObject.activeInHierarchy && ClanScreen.clanInfo.nameLabel.text == clan.Name);
            Assert.False(leaderboard.disabler.IsDisplayed);
            // Hidden so the shared fixture's menu is left without this panel open for later tests.
            ClanScreen.clanInfo.Hide();
        }

        /// <summary>
        /// The player of this device, kicked from another's clan by its founder, finds the notice
        /// in its inbox after a restart, with the clan's and the kicker's names.
        /// </summary>
        [Fact]
        public void KickedPlayerFindsTheNoticeInTheInbox()
        {
            Clan clan;
            string founder = game.FoundClan("kick-clan", "kick-clan", "_International", out clan);
            // Naming the founder "kick-clan" is what lets the notice's PlayerName be checked
            // against that string below.
            game.Post("api/player/" + founder + "/setname", new Dictionary<string, string> { { "name", "kick-clan" } });
            game.JoinClan(clan);
            game.Post("api/clans/sendmessage/" + founder, new Dictionary<string, string>
            {
                { "message", JsonConvert.SerializeObject(new ClanMessage { messageType = ClanMessageType.KickPlayer, affectedPlayerId = game.Player.PublicProfileID }) }
            });
            // The inbox is read only after a relogin, so the notice must come from the server
            // rather than from local state.
            game.Relogin();

            PlayerInboxEntry notice = game.Player.Inbox.entries.Single(e => e.EntryType == InboxEntryType.KickNotification);
            Assert.Equal(clan.Name, notice.ClanName);
            Assert.Equal("kick-clan", notice.PlayerName);
            BattleScreenUI battleScreen = game.Pmc.mainMenu.battleScreen;
            battleScreen.OpenNews();
            // One engine step lets the news screen build its items before they are counted.
            EngineLoop.Step();
            // Counts every inbox entry, not only the kick notice.
            Assert.Equal(game.Player.Inbox.entries.Count, battleScreen.newsUI.inboxContentContainer.GetComponentsInChildren<NewsItem>().Length);
        }
    }
}
