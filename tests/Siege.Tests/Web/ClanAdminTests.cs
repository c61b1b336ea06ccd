/*
 * Tests the clan admin jobs of this device's client while every other member acts only through the
 * server's routes, by session token with game.Get and game.Post. FoundClanAndJoin starts each
 * test: another device founds a clan with gems, this device joins it and is lifted to level 2 so
 * the clan hub shows. The others' moves go out through Send, and the test then polls with
 * OnlineGame.RunUntil until the client's own copies, game.Pmc.playerClan and
 * game.Pmc.clanMessages, show the change. All tests share one OnlineGame, so each one uses its own
 * device names, and Dispose leaves any battle a test left running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Tests.Coordinators;
using TMPro;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The clan jobs of several members: the player of this device in a clan that another player
    /// founded over the server's routes, with the others' actions made there too.
    /// </summary>
    [Collection("Engine")]
    public class ClanAdminTests : IClassFixture<OnlineGame>, IDisposable
    {
        /// <summary>
        /// The fixture is shared by every test in the class, so player, clan and battle state carry
        /// over from one test to the next.
        /// </summary>
        readonly OnlineGame game;

        public ClanAdminTests(OnlineGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// A battle a failed test left behind is left, so the next one starts from the menu.
        /// </summary>
        public void Dispose()
        {
            // xUnit disposes each test's instance after the test; a coordinator still set here
            // means the client is still in a battle.
            if (GameCoordinator.instance != null)
            {
                GameCoordinator.instance.LeaveBattle();
                // Waiting for both the ready flag and a cleared coordinator keeps the next test's
                // waits on GameCoordinator.instance from seeing the old battle.
                OnlineGame.RunUntil(() => GameMaster.instance.ReadyToJoinBattle && GameCoordinator.instance == null);
            }
        }

        /// <summary>
        /// Read through game.Pmc on each use, so it follows whatever main menu the fixture holds at
        /// that moment.
        /// </summary>
        ClanUI ClanScreen { get { return game.Pmc.mainMenu.clanScreen; } }

        /// <summary>
        /// Another device's player founds a clan and the player of this device joins it; returns
        /// the founder's session token.
        /// </summary>
        string FoundClanAndJoin(string device, out Clan clan)
        {
            // The founder logs in from its own device; its session token is what the clan routes
            // below take.
            string token = Login(device).sessionToken;
            // Gives the founder the tutorial gems, which the creation below, sent with useGems
            // true, can draw on.
            game.Get("api/player/" + token + "/awardtutorialgems");
            // Naming the clan after the device keeps each test's clan apart; it is open to anyone
            // from tier 0, and the created clan comes back through the out parameter.
            clan = JsonConvert.DeserializeObject<CreateClanPayload>(game.Post("api/clans/createclan/" + token, new Dictionary<string, string>
            {
                { "clanName", device }, { "locationType", "International" }, { "location", "_International" }, { "clanDesc", "d" }, { "icon", "0" },
                { "background", "0" }, { "border", "0" }, { "minTier", "0" }, { "recruitment", "Open" }, { "useGems", "true" }
            })).Clan;
            game.JoinClan(clan);
            // The clan page opens at level 2: the new player of this device is put there on this
            // device, after the server's player was taken, and the page redrawn as the menu does.
            game.Player.PlayerProgress.Level = 2;
            ClanScreen.RefreshUI();
            // Confirms that the hub, not the clan browser or the locked notice, is what the
            // redrawn page shows.
            Assert.True(ClanScreen.clanHub.gameObject.activeSelf);
            return token;
        }

        /// <summary>
        /// Another device's player, named after the device.
        /// </summary>
        LoginPayload Login(string device)
        {
            LoginPayload login = game.LoginOtherDevice(device);
            // Setting the name to the device name is what lets Row find this member's row by its
            // label text.
            game.Post("api/player/" + login.sessionToken + "/setname", new Dictionary<string, string> { { "name", device } });
            return login;
        }

        string Join(string device, string clanId)
        {
            LoginPayload login = Login(device);
            // The join goes through the server route with the new member's token; the returned
            // public profile ID is the key RankOf and Members lookups use.
            game.Get("api/clans/joinclan/" + clanId + "/" + login.sessionToken);
            return login.Player.PublicProfileID;
        }

        ClanMemberEntryUI Row(string name)
        {
            // Single throws when no row, or more than one, has this name, so member names must be
            // unique within the clan; device names are.
            return ClanScreen.clanInfo.memberContainer.GetComponentsInChildren<ClanMemberEntryUI>().Single(row => row.nameLabel.text == name);
        }

        void Send(string token, ClanMessage message)
        {
            // The message travels as JSON in the "message" form field; the reply is ignored, and
            // the tests wait for its effect on the client instead.
            game.Post("api/clans/sendmessage/" + token, new Dictionary<string, string> { { "message", JsonConvert.SerializeObject(message) } });
        }

        ClanRank RankOf(string profileId)
        {
            // Reads the client's copy of the clan, which lags the server until the client takes
            // the change, so callers check it inside RunUntil.
            return game.Pmc.playerClan.Members[profileId];
        }

        /// <summary>
        /// The other member of a friendly battle comes for its token and joins the player of this
        /// device on the relay; it gives up, and both are settled without rewards.
        /// </summary>
        void PlayFriendlyBattle(string memberToken, string challengeId)
        {
            // A JSON round trip makes an independent copy of the progress, so the checks at the
            // end compare against values from before the battle rather than the live object.
            PlayerProgress before = JsonConvert.DeserializeObject<PlayerProgress>(JsonConvert.SerializeObject(game.Player.PlayerProgress));
            // The member's join route hands back the relay address, port and battle token that the
            // opponent below connects with.
            BattleTokenPayload token = JsonConvert.DeserializeObject<BattleTokenPayload>(game.Get("api/player/" + memberToken + "/joinfriendlybattle/" + challengeId + "/0"));
            using (RelayOpponent member = new RelayOpponent(new TcpClient(token.relayAddress, token.relayPort)))
            {
                member.Send(new NetworkMessage { messageType = NetworkMessage.MessageType.Identification, player0Identification = token.battleToken, playerIndex = -1 });
                member.Join();
                // Waits until the client has built a relay coordinator and that coordinator has
                // reached Battling, so the end report below lands in a running battle.
                OnlineGame.RunUntil(() => GameCoordinator.instance is BattleRelayGameCoordinator && ((BattleRelayGameCoordinator)GameCoordinator.instance).state == BattleRelayGameCoordinator.CoordinatorState.Battling);
                BattleRelayGameCoordinator coordinator = (BattleRelayGameCoordinator)GameCoordinator.instance;
                Assert.True(game.Pmc.mainMenu.victoryRewardUI.inFriendlyBattle);

                // The member names the other index as winner: with member.index 1 the winner is
                // Player0, so the player of this device wins, as the next check confirms.
                member.ReportEnd(coordinator.gameSimulationContext.simulationManager.LockStepTurnID, member.index == 0 ? WinningPlayer.Player1 : WinningPlayer.Player0);
                OnlineGame.RunUntil(() => !GameMaster.instance.inFriendlyBattle);
                Assert.True(coordinator.ClientWonBattle());
                // The member's own reward record for the match must show a loss with no victory
                // points.
                PlayerBattleRewardPayload memberReward = JsonConvert.DeserializeObject<PlayerBattleRewardPayload>(game.Get("api/player/" + memberToken + "/getmatchreward/x/" + member.matchGUID));
                Assert.False(memberReward.PlayerWon);
                Assert.Equal(0, memberReward.VictoryPoints);
            }
            // Victory points, gold and the count of filled chest slots all match the copy taken
            // before, so the winner was not rewarded either; empty slots are null, hence the count
            // of non-null entries.
            Assert.Equal(before.VictoryPoints, game.Player.PlayerProgress.VictoryPoints);
            Assert.Equal(before.Gold, game.Player.PlayerProgress.Gold);
            Assert.Equal(before.CurrentChests.Count(c => c != null), game.Player.PlayerProgress.CurrentChests.Count(c => c != null));
        }

        string LastChallengeId()
        {
            // A challenge has no target message, while replies to it point at it, so the last
            // untargeted FriendlyBattle message is the open challenge.
            return game.Pmc.clanMessages.Last(m => m.messageType == ClanMessageType.FriendlyBattle && m.targetClanMessageId == null).id;
        }

        [Fact]
        public void FriendlyBattleChallengeOfAnotherIsTakenAndPlayedWithoutRewards()
        {
            Clan clan;
            string challenger = FoundClanAndJoin("admin-friendly", out clan);
            Send(challenger, new ClanMessage
            {
                messageType = ClanMessageType.FriendlyBattle,
                MessageText = JsonConvert.SerializeObject(new FriendlyBattleMessagePayload { ChallengeText = "Duel at noon" })
            });
            GameObject panel = ClanScreen.friendlyBattleUI;
            // The true argument lets the search reach inactive children, so the wait holds until
            // the panel itself is active and carries the founder's text.
            OnlineGame.RunUntil(() => panel.activeSelf && panel.GetComponentInChildren<TextMeshProUGUI>(true).text.Contains("Duel at noon"));

            ClanScreen.clanHub.OnAcceptFriendlyBattlePress();
            // Accepting goes through the rune selection; its battle press is what starts joining
            // the battle.
            game.Pmc.mainMenu.runeSelectionUI.OnBattlePress();
            OnlineGame.RunUntil(() => GameCoordinator.instance is BattleRelayGameCoordinator);
            Assert.False(panel.activeSelf);
            // The challenger's token plays the other member's side of the battle.
            PlayFriendlyBattle(challenger, LastChallengeId());
        }

        [Fact]
        public void FriendlyBattleChallengeOfThePlayerIsTakenAndPlayed()
        {
            Clan clan;
            string taker = FoundClanAndJoin("admin-challenged", out clan);
            ClanScreen.clanHub.OnFriendlyBattlePress();
            game.Pmc.mainMenu.runeSelectionUI.OnBattlePress();
            // Waits until the server has echoed this device's own challenge back into the clan
            // messages.
            OnlineGame.RunUntil(() => game.Pmc.clanMessages.Exists(m => m.messageType == ClanMessageType.FriendlyBattle && m.InitiatingPlayer == game.Player.PublicProfileID));
            Assert.True(ClanScreen.clanHub.waitingForFriendlyBattle);
            // The founder takes the challenge that this device posted.
            PlayFriendlyBattle(taker, LastChallengeId());
        }

        [Fact]
        public void OptionsEditReachesTheMemberAndLeavingTakesTheClan()
        {
            Clan clan;
            string founder = FoundClanAndJoin("admin-options", out clan);
            Send(founder, new ClanMessage
            {
                messageType = ClanMessageType.ClanUpdated,
                newClanOptions = new ClanOptions { Name = clan.Name, Description = "Edited", MinimumTier = 3, Location = clan.Location }
            });
            // The client's clan copy takes the edit before the options page is opened, so the page
            // fills from the updated values.
            OnlineGame.RunUntil(() => game.Pmc.playerClan.Description == "Edited");
            ClanScreen.ShowClanOptions();
            Assert.Equal("Edited", ClanScreen.clanOptions.descriptionInput.text);
            // A MinimumTier of 3 is shown as "4": the label reads the stored tier plus one.
            Assert.Equal("4", ClanScreen.clanOptions.minimumTierLabel.text);
            ClanScreen.clanOptions.Hide();

            // Leaving clears the player's ClanID and the client's clan, and the screen falls back
            // to the browser.
            ClanScreen.clanInfo.OnLeavePress();
            OnlineGame.RunUntil(() => game.Player.ClanID == null);
            Assert.Null(game.Pmc.playerClan);
            Assert.False(ClanScreen.clanHub.gameObject.activeSelf);
            Assert.True(ClanScreen.clanBrowser.gameObject.activeSelf);
        }

        /// <summary>
        /// A Moderator promotes, demotes and kicks a member from its row; demoted meanwhile, its
        /// next kick is refused and told; then the Clanmaster kicks it out.
        /// </summary>
        [Fact]
        public void MemberRowsOfferWhatTheRankAllowsAndARefusalIsShown()
        {
            Clan clan;
            string founder = FoundClanAndJoin("admin-rows", out clan);
            string me = game.Player.PublicProfileID;
            // Two promotions lift this device's player from Member through Veteran to Moderator,
            // the rank the row checks below rely on.
            Send(founder, new ClanMessage { messageType = ClanMessageType.PromotePlayer, affectedPlayerId = me });
            Send(founder, new ClanMessage { messageType = ClanMessageType.PromotePlayer, affectedPlayerId = me });
            string recruit = Join("admin-recruit", clan.id);
            string second = Join("admin-second", clan.id);
            OnlineGame.RunUntil(() => RankOf(me) == ClanRank.Moderator);

            ClanScreen.clanHub.OnClanInfoPress();
            // Four rows: founder, this device's player, recruit and second.
            OnlineGame.RunUntil(() => ClanScreen.clanInfo.memberContainer.GetComponentsInChildren<ClanMemberEntryUI>().Length == 4);
            // The founder's row offers no kick to a Moderator.
            Assert.False(Row("admin-rows").kickButton.gameObject.activeSelf);
            Assert.True(Row("admin-recruit").promoteButton.gameObject.activeSelf);
            Assert.False(Row("admin-recruit").demoteButton.gameObject.activeSelf);

            Row("admin-recruit").OnPromotePress();
            // After the promotion the recruit's row drops its promote button as well as changing
            // rank.
            OnlineGame.RunUntil(() => RankOf(recruit) == ClanRank.Veteran && !Row("admin-recruit").promoteButton.gameObject.activeSelf);
            Row("admin-recruit").OnDemotePress();
            OnlineGame.RunUntil(() => RankOf(recruit) == ClanRank.Member);
            Row("admin-recruit").OnKickPress();
            OnlineGame.RunUntil(() => !game.Pmc.playerClan.Members.ContainsKey(recruit) && ClanScreen.clanInfo.memberContainer.GetComponentsInChildren<ClanMemberEntryUI>().Length == 3);
            Assert.Equal("3", ClanScreen.clanHub.membersLabel.text);

            // The demotion is sent and the kick pressed at once, before the client knows of it, so
            // the server judges the kick by the new Veteran rank and refuses it.
            Send(founder, new ClanMessage { messageType = ClanMessageType.DemotePlayer, affectedPlayerId = me });
            Row("admin-second").OnKickPress();
            // The refusal reaches the player as the info popup with the server's "NotAllowed"
            // text.
            OnlineGame.RunUntil(() => InfoPopupUI.instance.disabler.IsDisplayed && InfoPopupUI.instance.messageLabel.text == "NotAllowed");
            OnlineGame.RunUntil(() => RankOf(me) == ClanRank.Veteran && !Row("admin-second").kickButton.gameObject.activeSelf);
            // The refused kick left the second member in the clan.
            Assert.True(game.Pmc.playerClan.Members.ContainsKey(second));
            InfoPopupUI.instance.Close();

            // A kick by the founder removes this device's player, and the screen falls back to the
            // browser as on leaving.
            Send(founder, new ClanMessage { messageType = ClanMessageType.KickPlayer, affectedPlayerId = me });
            OnlineGame.RunUntil(() => game.Player.ClanID == null);
            Assert.False(ClanScreen.clanHub.gameObject.activeSelf);
            Assert.True(ClanScreen.clanBrowser.gameObject.activeSelf);
        }

        [Fact]
        public void RunePointsAreContributedToAClanRune()
        {
            // Any inbox entry carrying a rune award is removed first, and the wait holds until the
            // client's inbox no longer lists it.
            PlayerInboxEntry reward = game.Player.Inbox.entries.FirstOrDefault(e => e.RuneAward > 0);
            if (reward != null)
            {
                new RemoveInboxMessageRequest().Send(reward.id);
                OnlineGame.RunUntil(() => !game.Player.Inbox.entries.Any(e => e.id == reward.id));
            }
            Clan clan;
            FoundClanAndJoin("admin-runes", out clan);
            // The first rune of clan rank in the ruleset; its position in RuneInfo is used as the
            // index of its entry in the rune list.
            SeasonRuneInfo clanRune = GameMaster.instance.MetaRuleset.SeasonRule.RuneInfo.First(r => r.Rank == RuneRank.Clan);

            RuneSelectionUI runeSelection = game.Pmc.mainMenu.runeSelectionUI;
            runeSelection.Show(false, null);
            RuneProgressEntryUI[] entries = runeSelection.entryContainer.GetComponentsInChildren<RuneProgressEntryUI>();
            entries[Array.IndexOf(GameMaster.instance.MetaRuleset.SeasonRule.RuneInfo, clanRune)].OnRuneProgressPress();
            RuneInfoPopupUI popup = runeSelection.runeInfoPopup;
            // The popup offers three contribution amounts; only the first and third buttons'
            // states are checked.
            Assert.Equal(3, popup.contributeButtons.Length);
            Assert.True(popup.contributeButtons[0].interactable);
            Assert.False(popup.contributeButtons[2].interactable);

            popup.OnContributePress(0);
            // Done once the clan's season rune shows the first amount spent, and the next check
            // finds the same amount recorded under this player's profile ID.
            OnlineGame.RunUntil(() => game.Pmc.playerClan.Season.Runes.Any(r => r.RuneId == clanRune.RuneId && r.RunePointsSpent == popup.contributeAmounts[0]));
            Assert.Equal(popup.contributeAmounts[0], game.Pmc.playerClan.Season.Runes.Single(r => r.RuneId == clanRune.RuneId).RuneContributions[game.Player.PublicProfileID]);
            runeSelection.Hide();
        }

        [Fact]
        public void ClanChestFillsFromAMembersWonBattle()
        {
            Clan clan;
            FoundClanAndJoin("admin-chest", out clan);
            // One opponent plays on the founder's device, a clan member, and the other on a device
            // outside the clan.
            using (RelayOpponent member = new RelayOpponent(game, "admin-chest"))
            using (RelayOpponent outsider = new RelayOpponent(game, "admin-chest-outsider"))
            {
                member.Join();
                outsider.Join();
                // The first confirm-command notice gives the current lockstep turn, which the end
                // report must name.
                NetworkMessage turn = member.WaitFor(NetworkMessage.MessageType.NotifyConfirmCommand);
                member.Send(new NetworkMessage
                {
                    messageType = NetworkMessage.MessageType.EndBattle,
                    playerIndex = member.index,
                    lockStepTurnID = turn.lockStepTurnID,
                    gameCompletionInfo = new NetworkMessage.CompletionInfo
                    {
                        completedReason = BattleCompletedReason.VictoryCondition,
                        winner = member.index == 0 ? WinningPlayer.Player0 : WinningPlayer.Player1,
                        playerDestructionPoints = member.index == 0 ? new[] { 3, 0 } : new[] { 0, 3 },
                        playerUsedRune = new bool[2]
                    }
                });
                // Waiting for the relay's EndBattle makes sure the result was settled before the
                // connections are closed.
                member.WaitFor(NetworkMessage.MessageType.EndBattle);
            }

            ClanScreen.clanHub.OnClanChestPress();
            ClanChestUI chest = ClanScreen.clanHub.clanChestUI;
            // The shield count reads "3/" followed by the goal, from the 3 destruction points of
            // the member's win.
            OnlineGame.RunUntil(() => chest.gameObject.activeSelf && chest.shieldsLabel.text.StartsWith("3/"));
            // Filling the chest leaves its end time ahead of the client's clock.
            Assert.True(game.Pmc.playerClan.ChestEndTime > GameMaster.instance.ClientTimeUTC());
            chest.Hide();
        }
    }
}
