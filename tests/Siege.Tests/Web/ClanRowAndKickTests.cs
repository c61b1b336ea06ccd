using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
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

        ClanUI ClanScreen { get { return game.Pmc.mainMenu.clanScreen; } }

        /// <summary>
        /// Another device's player, named after the device, founds a clan of that name; returns
        /// its session token.
        /// </summary>
        string FoundClan(string device, out Clan clan)
        {
            string token = game.LoginOtherDevice(device).sessionToken;
            game.Post("api/player/" + token + "/setname", new Dictionary<string, string> { { "name", device } });
            game.Get("api/player/" + token + "/awardtutorialgems");
            clan = JsonConvert.DeserializeObject<CreateClanPayload>(game.Post("api/clans/createclan/" + token, new Dictionary<string, string>
            {
                { "clanName", device }, { "locationType", "International" }, { "location", "_International" }, { "clanDesc", "d" }, { "icon", "0" },
                { "background", "0" }, { "border", "0" }, { "minTier", "0" }, { "recruitment", "Open" }, { "useGems", "true" }
            })).Clan;
            return token;
        }

        [Fact]
        public void ClanRowOnTheLeaderboardOpensThatClansPage()
        {
            Clan clan;
            FoundClan("row-clan", out clan);
            MainMenuUI menu = game.Pmc.mainMenu;
            LeaderboardUI leaderboard = menu.battleScreen.leaderboardUI;
            menu.battleScreen.OpenLeaderboard();
            leaderboard.OnTabPress((int)LeaderboardView.Clans);
            OnlineGame.RunUntil(() => leaderboard.GetComponentsInChildren<LeaderboardEntryUI>().Any(row => row.nameLabel.text == clan.Name));
            leaderboard.GetComponentsInChildren<LeaderboardEntryUI>().First(row => row.nameLabel.text == clan.Name).OnEntryPress();
            OnlineGame.RunUntil(() => ClanScreen.clanInfo.gameObject.activeInHierarchy && ClanScreen.clanInfo.nameLabel.text == clan.Name);
            Assert.False(leaderboard.disabler.IsDisplayed);
            ClanScreen.clanInfo.Hide();
        }

        /// <summary>
        /// The player of this device, made Moderator of another's clan, kicks a member from its
        /// row; the kicked player's next login finds the notice in its inbox.
        /// </summary>
        [Fact]
        public void KickedPlayerFindsTheNoticeInTheInbox()
        {
            Clan clan;
            string founder = FoundClan("kick-clan", out clan);
            string me = game.Player.PublicProfileID;
            new JoinClanWebRequest().Send(clan.id, null);
            OnlineGame.RunUntil(() => game.Pmc.playerClan != null && game.Pmc.playerClan.id == clan.id);
            // The chat poll, opened within a round of the server's (250 ms), hears the promotions.
            Stopwatch clock = Stopwatch.StartNew();
            OnlineGame.RunUntil(() => clock.ElapsedMilliseconds > 500);
            foreach (int promotion in new[] { 1, 2 })
            {
                game.Post("api/clans/sendmessage/" + founder, new Dictionary<string, string> { { "message", JsonConvert.SerializeObject(new ClanMessage { messageType = ClanMessageType.PromotePlayer, affectedPlayerId = me }) } });
            }
            LoginPayload kicked = game.LoginOtherDevice("kick-member");
            game.Post("api/player/" + kicked.sessionToken + "/setname", new Dictionary<string, string> { { "name", "kick-member" } });
            game.Get("api/clans/joinclan/" + clan.id + "/" + kicked.sessionToken);
            game.Player.PlayerProgress.Level = 2;
            OnlineGame.RunUntil(() => game.Pmc.playerClan.Members[me] == ClanRank.Moderator && game.Pmc.playerClan.Members.ContainsKey(kicked.Player.PublicProfileID));

            ClanScreen.RefreshUI();
            ClanScreen.clanHub.OnClanInfoPress();
            OnlineGame.RunUntil(() => ClanScreen.clanInfo.memberContainer.GetComponentsInChildren<ClanMemberEntryUI>().Length == 3);
            ClanScreen.clanInfo.memberContainer.GetComponentsInChildren<ClanMemberEntryUI>().Single(row => row.nameLabel.text == "kick-member").OnKickPress();
            OnlineGame.RunUntil(() => !game.Pmc.playerClan.Members.ContainsKey(kicked.Player.PublicProfileID));

            PlayerInboxEntry notice = game.LoginOtherDevice("kick-member").Player.Inbox.entries.Single(e => e.EntryType == InboxEntryType.KickNotification);
            Assert.Equal(clan.Name, notice.ClanName);
            Assert.Equal(game.Player.DisplayName, notice.PlayerName);
        }
    }
}
