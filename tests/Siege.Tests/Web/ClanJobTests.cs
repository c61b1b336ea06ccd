/*
 * Tests the clan screens' jobs by driving this device's client while the other players are devices
 * that call the server's routes by session token. Clans are founded with game.FoundClan and joined
 * through the join route or game.JoinClan; messages from others go through Send, which checks that
 * the server accepted them. Each result is waited for with OnlineGame.RunUntil on the client's
 * clan messages, player or screen objects. LogInAs moves this device onto another player by a
 * device link when a test needs a player with a given clan or none. The fixture is shared, so each
 * test uses its own device and clan names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Tests.Coordinators;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The clan screens' jobs: search, chat, creation, shared replays and card donations. The other
    /// players are other devices that talk to the server directly. The fixture's new player is
    /// below the clan screen's level, so a test opens a sub-screen as the home screen would from
    /// that level on.
    /// </summary>
    [Collection("Engine")]
    public class ClanJobTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public ClanJobTests(OnlineGame game)
        {
            this.game = game;
        }

        ClanUI Clans { get { return game.Pmc.mainMenu.clanScreen; } }

        void Send(string token, ClanMessage message)
        {
            // The server's reply must carry "Succeeded":true, so a rejected message fails the test
            // right here instead of in a later wait.
            Assert.Contains("\"Succeeded\":true", game.Post("api/clans/sendmessage/" + token, new Dictionary<string, string> { { "message", JsonConvert.SerializeObject(message) } }));
        }

        /// <summary>
        /// This device moves to the other player by its link code and logs in again; that player
        /// has been through the tutorial, as the fixture's has, so no tutorial match takes the menu.
        /// </summary>
        void LogInAs(string token, string publicProfileId)
        {
            // Marks the other player's tutorial as done through the server route before the move.
            game.Get("api/player/" + token + "/updatetutorial/" + (int)Tutorial.None + "/200");
            // The generatedevicelink route returns the link code, which the client's request then
            // uses to move this device.
            new LinkDeviceWebRequest().Send(game.Get("api/player/" + token + "/generatedevicelink"));
            // Waits until the client holds the other player, its main menu is rebuilt and a battle
            // can be joined.
            OnlineGame.RunUntil(() => game.Pmc != null && game.Pmc.player != null && game.Pmc.player.PublicProfileID == publicProfileId
                && game.Pmc.mainMenu != null && GameMaster.instance.ReadyToJoinBattle);
        }

        bool HasChat(string text)
        {
            // Needs both the Chat type and the exact text, so other message types with the same
            // text don't count.
            return game.Pmc.clanMessages.Any(m => m.messageType == ClanMessageType.Chat && m.MessageText == text);
        }

        [Fact]
        public void ChatReachesAPlayerWhoJoinsAndAMemberWhoLogsIn()
        {
            Clan clan;
            string founder = game.FoundClan("chat-founder", "Chatters", "_International", out clan);
            string member = game.LoginOtherDevice("chat-member").sessionToken;
            game.Get("api/clans/joinclan/" + clan.id + "/" + member);
            // This chat is posted before this device joins, so seeing it afterwards shows that the
            // history comes with the join.
            Send(member, new ClanMessage { messageType = ClanMessageType.Chat, MessageText = "before" });

            game.JoinClan(clan);
            OnlineGame.RunUntil(() => HasChat("before"));
            Send(member, new ClanMessage { messageType = ClanMessageType.Chat, MessageText = "after" });
            OnlineGame.RunUntil(() => HasChat("after"));

            // The founder's player logs in on this device: a member from the start.
            LogInAs(founder, clan.Members.Keys.Single());
            OnlineGame.RunUntil(() => HasChat("before") && HasChat("after"));
            Send(member, new ClanMessage { messageType = ClanMessageType.Chat, MessageText = "later" });
            OnlineGame.RunUntil(() => HasChat("later"));
            // Below the clan level only the locked notice shows.
            Assert.False(Clans.clanHub.gameObject.activeSelf);
            Assert.False(Clans.clanBrowser.gameObject.activeSelf);
        }

        [Fact]
        public void BrowserSearchesWhenOpenedAndWhenAnOptionChanges()
        {
            Clan small;
            Clan large;
            // Both clans are in the same country; the large one gets a second member below, the
            // small one keeps only its founder.
            game.FoundClan("search-small", "Search Small", "Country_FR", out small);
            game.FoundClan("search-large", "Search Large", "Country_FR", out large);
            game.Get("api/clans/joinclan/" + large.id + "/" + game.LoginOtherDevice("search-member").sessionToken);
            BrowseClansUI browser = Clans.clanBrowser;
            // Names are sorted and null entries dropped, so the comparisons below don't depend on
            // row order.
            Func<string[]> shown = () => browser.GetComponentsInChildren<ClanEntryUI>().Where(e => e != null).Select(e => e.nameLabel.text).OrderBy(n => n).ToArray();

            Clans.ShowClanBrowser();
            // Opening the browser alone must run a search that lists both clans.
            OnlineGame.RunUntil(() => shown().Contains("Search Small") && shown().Contains("Search Large"));

            // The location list has a row per location, in the order of the game's list.
            browser.advancedOptionsContainer.OnLocationPress();
            OnlineGame.RunUntil(() => Clans.selectionUI.GetComponentsInChildren<ListSelectionEntryUI>().Length > 0);
            // Picks the row at Country_FR's position in the location code list.
            Clans.selectionUI.GetComponentsInChildren<ListSelectionEntryUI>()[GameMaster.GetLocationCodeStrings().Keys.ToList().IndexOf("Country_FR")].OnButtonPress();
            OnlineGame.RunUntil(() => shown().SequenceEqual(new[] { "Search Large", "Search Small" }));

            // Marks where the server log ends now, so only a search made after the next press
            // counts.
            int served = game.ServerLog.Length;
            browser.advancedOptionsContainer.OnMinMemberIncrementPress();
            // Raising the minimum member count sends a new search that leaves out the one-member
            // small clan.
            OnlineGame.RunUntil(() => game.ServerLog.IndexOf("/api/clans/searchclans/", served, StringComparison.Ordinal) >= 0 && shown().SequenceEqual(new[] { "Search Large" }));
        }

        [Fact]
        public void ClanIsCreatedWithGemsWhenTheGoldIsShort()
        {
            LoginPayload fresh = game.LoginOtherDevice("clan-creator");
            // A new player with no clan, so creation is open to it.
            LogInAs(fresh.sessionToken, fresh.Player.PublicProfileID);
            new AwardTutorialGemsWebRequest().Send();
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.Gems > 0);
            PlayerProgress progress = game.Player.PlayerProgress;
            int gems = progress.Gems;
            // The gem price of the gold the player lacks for the clan's creation cost, worked out
            // from the player's progress.
            int price = GameMaster.instance.MetaRuleset.StoreRules.GemsRequiredForGoldBalance(GameMaster.instance.MetaRuleset.clanRuleset.creationGoldCost, progress);

            Clans.ShowClanCreation();
            Clans.clanCreation.nameInput.text = "Gem Makers";
            Clans.clanCreation.OnConfirmPress();
            // The gold falls short, so confirming opens the gems popup instead of creating the
            // clan, with the price formatted with N0 group separators.
            Assert.True(PurchaseCoinsForGemsPopup.instance.disabler.IsDisplayed);
            Assert.Equal(price.ToString("N0"), PurchaseCoinsForGemsPopup.instance.gemsText.text);
            PurchaseCoinsForGemsPopup.instance.UseGemsButtonClick();

            OnlineGame.RunUntil(() => game.Pmc.playerClan != null);
            Assert.Equal("Gem Makers", game.Pmc.playerClan.Name);
            Assert.Equal(game.Pmc.playerClan.id, game.Player.ClanID);
            // Exactly the shown price came off the gems.
            Assert.Equal(gems - price, game.Player.PlayerProgress.Gems);
            Assert.False(Clans.clanCreation.gameObject.activeSelf);
        }

        [Fact]
        public void ReplaySharedInTheChatOpensItsPopupAndPlays()
        {
            string matchGUID;
            using (RelayOpponent first = new RelayOpponent(game, "clan-replay-0"))
            using (RelayOpponent second = new RelayOpponent(game, "clan-replay-1"))
            {
                first.Join();
                second.Join();
                // The second player ends the match as a draw at the first confirmed turn; its
                // match GUID is the replay shared below.
                second.ReportEnd(second.WaitFor(NetworkMessage.MessageType.NotifyConfirmCommand).lockStepTurnID, WinningPlayer.Draw);
                second.WaitFor(NetworkMessage.MessageType.EndBattle);
                matchGUID = second.matchGUID;
            }
            Clan clan;
            string sharer = game.FoundClan("clan-replay-sharer", "Replayers", "_International", out clan);
            game.JoinClan(clan);
            ClanHubUI hub = Clans.clanHub;
            Clans.ShowClanHub();
            // The payload gives the share text and the names the chat row and popup display.
            Send(sharer, new ClanMessage
            {
                messageType = ClanMessageType.ShareReplay,
                ReplayID = matchGUID,
                MessageText = JsonConvert.SerializeObject(new ReplayDisplayPayload { ShareMessage = "look", P1DisplayName = "first", P2DisplayName = "second" })
            });

            OnlineGame.RunUntil(() => hub.GetComponentsInChildren<SharedReplayMessageUI>().Length == 1);
            SharedReplayMessageUI row = hub.GetComponentInChildren<SharedReplayMessageUI>();
            Assert.Contains("look", row.label.text);
            row.OnReplayPress();
            OnlineGame.RunUntil(() => hub.replayPopup.gameObject.activeSelf);
            // The popup shows a 0 - 0 score for the match that ended at its first turn.
            Assert.Equal("0 - 0", hub.replayPopup.scoreText.text);

            hub.replayPopup.OnWatchPress();
            // Waits until a replay coordinator has played the match to its end.
            OnlineGame.RunUntil(() => GameCoordinator.instance is ReplayGameCoordinator && GameCoordinator.instance.gameSimulationContext != null && GameCoordinator.instance.gameSimulationContext.gameComplete);
            // Restarting from the gameplay screen leaves the replay, and the wait returns to the
            // menu before the next test.
            game.Pmc.gameplayUI.RestartGameClick();
            OnlineGame.RunUntil(() => GameMaster.instance.ReadyToJoinBattle && GameCoordinator.instance == null);
        }

        /// <summary>
        /// The player asks the clan for a card and another member gives one; then that member asks
        /// for the same card and the player gives it back. Each card moves, and each player hears
        /// of what the other did through the action queue the ping points to.
        /// </summary>
        [Fact]
        public void DonatedCardsMoveAndTheDonorIsRewardedThroughTheActionQueue()
        {
            Clan clan;
            game.FoundClan("donation-founder", "Donors", "_International", out clan);
            LoginPayload donor = game.LoginOtherDevice("donation-donor");
            game.Get("api/clans/joinclan/" + clan.id + "/" + donor.sessionToken);
            // The donor gets a tutorial chest and gems and opens the chest, so it owns a card it
            // can give.
            game.Get("api/player/" + donor.sessionToken + "/awardtutorialchest/1");
            game.Get("api/player/" + donor.sessionToken + "/awardtutorialgems");
            ChestOpenPayload chest = JsonConvert.DeserializeObject<ChestOpenPayload>(game.Get("api/player/" + donor.sessionToken + "/openchest/0/True"));
            int cardId = chest.Player.PlayerProgress.Cards.First(c => c.Quantity > 0).CardId;
            game.JoinClan(clan);
            ClanHubUI hub = Clans.clanHub;
            Clans.ShowClanHub();
            // The count of that card this device's player holds before any donation.
            int owned = game.Player.GetCardById(cardId, false).Quantity;

            hub.OnRequestCardPress();
            hub.donationSelectionUI.SelectCard(cardId);
            hub.donationSelectionUI.OnRequestPress();
            OnlineGame.RunUntil(() => game.Pmc.clanMessages.Any(m => m.InitiatingPlayer == game.Player.PublicProfileID && m.messageType == ClanMessageType.DonationRequest));
            ClanMessage request = game.Pmc.clanMessages.Last(m => m.InitiatingPlayer == game.Player.PublicProfileID && m.messageType == ClanMessageType.DonationRequest);
            // The donor's reply points at the request and gives one card.
            Send(donor.sessionToken, new ClanMessage { messageType = ClanMessageType.DonationRequest, targetClanMessageId = request.id, TotalDonated = 1 });
            // The ping makes the client fetch the action queue, which carries the card the donor
            // gave.
            new ServerPingWebRequest().Send();
            OnlineGame.RunUntil(() => game.Player.GetCardById(cardId, false).Quantity == owned + 1);
            // Asking for a card starts a wait before the next request can be made.
            Assert.True(game.Player.NextDonationRequestTime > GameMaster.instance.ClientTimeUTC());
            // The request's row shows the count given out of the total allowed.
            OnlineGame.RunUntil(() => hub.GetComponentsInChildren<DonationRequestMessageUI>().Single(r => r.id == request.id).countLabel.text == "1/" + request.TotalAllowed);

            // A message with no target and a card ID is the donor's own request for that card.
            Send(donor.sessionToken, new ClanMessage { messageType = ClanMessageType.DonationRequest, CardRequest = cardId });
            // Waits for the donor's request row to show a donate button for this device's player.
            OnlineGame.RunUntil(() => hub.GetComponentsInChildren<DonationRequestMessageUI>().Any(r => r.id != request.id && r.donateButton.activeSelf));
            DonationRequestMessageUI asked = hub.GetComponentsInChildren<DonationRequestMessageUI>().Single(r => r.id != request.id);
            int gold = game.Player.PlayerProgress.Gold;
            asked.DonatePress();
            OnlineGame.RunUntil(() => game.Pmc.clanMessages.Any(m => m.targetClanMessageId == asked.id));
            // A second ping brings the result of the player's own donation back from the action
            // queue.
            new ServerPingWebRequest().Send();
            OnlineGame.RunUntil(() => game.Player.Stats.TotalDonated == 1);
            // The given card leaves the player with the count from before, and the donation pays
            // gold.
            Assert.Equal(owned, game.Player.GetCardById(cardId, false).Quantity);
            Assert.True(game.Player.PlayerProgress.Gold > gold);
        }
    }
}
