/*
 * Checks clan joining, leaderboard fetching, news reading and inbox removal on the shared online
 * game. A second player, where one is needed, is made by logging another device id straight into
 * the server through Get and Post, outside the client. The client's side is driven through its
 * requests or screens, and frames run until the player or the server's log shows the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// Clans, leaderboards, news and the inbox; another player, where one is needed, is another
    /// device that talks to the server directly.
    /// </summary>
    [Collection("Engine")]
    public class SocialTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public SocialTests(OnlineGame game)
        {
            this.game = game;
        }

        [Fact]
        public void ClanMadeByAnotherPlayerIsJoined()
        {
            string token = game.LoginOtherDevice("clan-founder").sessionToken;
            // The founder gets the tutorial gems first because the clan is created with useGems
            // set to true.
            game.Get("api/player/" + token + "/awardtutorialgems");
            CreateClanPayload created = JsonConvert.DeserializeObject<CreateClanPayload>(game.Post("api/clans/createclan/" + token, new Dictionary<string, string>
            {
                { "clanName", "Loopback" }, { "locationType", "International" }, { "location", "_International" }, { "clanDesc", "d" }, { "icon", "0" },
                { "background", "0" }, { "border", "0" }, { "minTier", "0" }, { "recruitment", "Open" }, { "useGems", "true" }
            }));
            Assert.NotNull(created.Clan);

            new JoinClanWebRequest().Send(created.Clan.id, null);
            OnlineGame.RunUntil(() => game.Pmc.playerClan != null);
            // The clan's id is checked on the player as well as on the coordinator's clan.
            Assert.Equal(created.Clan.id, game.Player.ClanID);
        }

        [Fact]
        public void LeaderboardIsFetchedWhenOpened()
        {
            game.Pmc.mainMenu.battleScreen.OpenLeaderboard();
            // RunUntilServed waits only for the path, whatever its status, so the last matching
            // log line is then checked for a 200.
            game.RunUntilServed("/api/leaderboards/");
            Assert.Contains(" -> 200", game.ServerLog.Split('\n').Last(l => l.Contains("/api/leaderboards/")));
        }

        [Fact]
        public void NewsIsFetchedAndRead()
        {
            // The newest news date that is not in the future, read straight from the server's
            // news.json.
            DateTime newest = JObject.Parse(game.Get("news.json"))["news"].Select(item => item["date"].Value<DateTime>()).Where(date => date <= DateTime.UtcNow).Max();
            // Both flags are cleared so that the wait below sees this fetch and not the one made
            // at start.
            NewsUI.instance.hasNews = false;
            game.Pmc.mainMenu.newsFetched = false;
            NewsUI.instance.FetchTheNews();
            OnlineGame.RunUntil(() => game.Pmc.mainMenu.newsFetched);
            Assert.True(NewsUI.instance.hasNews);
            // latestSeenNews counts whole minutes from the base date in the assert: an item one
            // day after it gives 1440.
            Assert.Equal((int)(newest - new DateTime(2001, 1, 1)).TotalMinutes, NewsUI.instance.latestSeenNews);
        }

        [Fact]
        public void InboxMessageIsRemovedAndItsGoldGiven()
        {
            // First throws if the player's inbox holds no entry with gold.
            PlayerInboxEntry entry = game.Player.Inbox.entries.First(e => e.GoldAward > 0);
            int gold = game.Player.PlayerProgress.Gold;
            new RemoveInboxMessageRequest().Send(entry.id);
            OnlineGame.RunUntil(() => !game.Player.Inbox.entries.Any(e => e.id == entry.id));
            // The exact sum fails if any other gold change arrives between the read and the
            // removal.
            Assert.Equal(gold + entry.GoldAward, game.Player.PlayerProgress.Gold);
        }
    }
}
