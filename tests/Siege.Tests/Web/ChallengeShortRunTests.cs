using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Siege.Tests.Coordinators;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The client against the server stand-in on a copy of data/ whose challenge opens at level 1
    /// and ends at 2 wins or 2 losses, with its one-time reward at 2 wins.
    /// </summary>
    public sealed class ShortChallengeGame : ChangedRulesGame
    {
        public ShortChallengeGame() : base("challenges.json", challenges =>
        {
            challenges["MinPlayerLevel"] = 1;
            JToken challenge = challenges["Challenges"][0];
            challenge["MaxWins"] = 2;
            challenge["MaxLosses"] = 2;
            challenge["OneTimeRewards"][0]["WinsRequired"] = 2;
        })
        {
        }
    }

    [Collection("Engine")]
    public class ChallengeEntryTests : IClassFixture<ShortChallengeGame>
    {
        readonly OnlineGame game;

        public ChallengeEntryTests(ShortChallengeGame fixture)
        {
            game = fixture.Game;
        }

        /// <summary>
        /// Join shows the fee paid (the first entry is free) and the run; Leave ends it; joining
        /// again costs 10 gems the player lacks, and the screen says so.
        /// </summary>
        [Fact]
        public void JoinShowsTheFeeOrWhyNotAndLeaveEndsTheRun()
        {
            ChallengesUI challenges = game.Pmc.mainMenu.challengeUI;
            challenges.OnChallengePress(0);
            ChallengeProgressUI progress = challenges.challengeProgressUI;
            progress.OnJoinPress();
            OnlineGame.RunUntil(() => progress.entryLabel.text.Length > 0);
            Assert.Equal("0", progress.entryLabel.text);
            Assert.Equal("CHALLENGE_1", game.Player.ChallengeState.ChallengeId);
            Assert.True(progress.battleButton.activeSelf);

            progress.OnLeavePress();
            OnlineGame.RunUntil(() => progress.joinButton.activeSelf);
            Assert.Null(game.Player.ChallengeState.ChallengeId);

            progress.OnJoinPress();
            OnlineGame.RunUntil(() => progress.entryLabel.text.Length > 0);
            Assert.Equal("Not enough gems for the entry fee", progress.entryLabel.text);
            Assert.True(progress.joinButton.activeSelf);
        }
    }

    [Collection("Engine")]
    public class ChallengeShortRunTests : IClassFixture<ShortChallengeGame>
    {
        readonly OnlineGame game;

        public ChallengeShortRunTests(ShortChallengeGame fixture)
        {
            game = fixture.Game;
        }

        ChallengeProgressUI OpenChallenge()
        {
            MainMenuUI menu = game.Pmc.mainMenu;
            menu.OnPageButtonPress(MainMenuUI.ChallengesPage);
            menu.challengeUI.OnChallengePress(0);
            return menu.challengeUI.challengeProgressUI;
        }

        /// <summary>
        /// A battle of the run against a player on another device, who reports the result; the
        /// client taps Continue on the end screen. Returns the progress screen's wins and losses
        /// as the menu comes back, before the reward sequence counts the result in.
        /// </summary>
        string PlayBattle(ChallengeProgressUI progress, string opponentSession, bool clientWins)
        {
            BattleTokenPayload token = JsonConvert.DeserializeObject<BattleTokenPayload>(game.Get("api/player/" + opponentSession + "/joinchallengebattle/0"));
            using (RelayOpponent opponent = new RelayOpponent(new TcpClient(token.relayAddress, token.relayPort)))
            {
                opponent.Send(new NetworkMessage { messageType = NetworkMessage.MessageType.Identification, player0Identification = token.battleToken, playerIndex = -1 });
                progress.OnBattlePress();
                game.Pmc.mainMenu.runeSelectionUI.OnBattlePress();
                OnlineGame.RunUntil(() => GameCoordinator.instance is BattleRelayGameCoordinator
                    && ((BattleRelayGameCoordinator)GameCoordinator.instance).state >= BattleRelayGameCoordinator.CoordinatorState.WaitingForOpponent);
                BattleRelayGameCoordinator coordinator = (BattleRelayGameCoordinator)GameCoordinator.instance;
                opponent.Join();
                OnlineGame.RunUntil(() => coordinator.gameSimulationContext != null && coordinator.gameSimulationContext.simulationManager.LockStepTurnID >= 2);
                WinningPlayer winner = clientWins == (opponent.index == 0) ? WinningPlayer.Player1 : WinningPlayer.Player0;
                opponent.ReportEnd(coordinator.gameSimulationContext.simulationManager.LockStepTurnID, winner);
                OnlineGame.RunUntil(() => coordinator.gameSimulationContext.gameComplete);
            }
            EndGameUI end = null;
            OnlineGame.RunUntil(() => (end = game.Pmc.gameplayUI.GetComponentInChildren<EndGameUI>(true)) != null && end.gameObject.activeInHierarchy && end.continueButton.activeSelf);
            end.OnContinuePress();
            VictoryRewardUI reward = game.Pmc.mainMenu.victoryRewardUI;
            OnlineGame.RunUntil(() => game.Pmc.mainMenu.gameObject.activeSelf);
            string before = progress.winsLabel.text + " " + progress.lossesLabel.text;
            OnlineGame.RunUntil(() => GameCoordinator.instance == null && GameMaster.instance.ReadyToJoinBattle && !reward.visible);
            return before;
        }

        /// <summary>
        /// Win, loss, win against another player who joined the run too: each result is counted
        /// on the progress screen by its reward sequence, whose chest keeps its size; the last
        /// win brings the one-time reward's gold and the run's end, shown on the challenge page
        /// with the chest and again after a restart; the chest opens and ends the run. It is a
        /// draft chest: a row past the three is no pick, a card taken from each row in turn
        /// shows, and the picks' cards and the chest's gold are the player's, after a restart
        /// too.
        /// </summary>
        [Fact]
        public void RunCountsWinsAndLossesToItsEndThenItsDraftChestIsPicked()
        {
            LoginPayload other = game.LoginOtherDevice("challengetests-opponent");
            Assert.True(JsonConvert.DeserializeObject<JoinChallengePayload>(game.Get("api/player/" + other.sessionToken + "/joinchallenge/CHALLENGE_1")).Succeeded);
            ChallengeProgressUI progress = OpenChallenge();
            progress.OnJoinPress();
            OnlineGame.RunUntil(() => progress.battleButton.activeSelf);
            RectTransform rewardChest = game.Pmc.mainMenu.victoryRewardUI.chestUI.GetComponent<RectTransform>();
            Vector2 chestSize = rewardChest.sizeDelta;

            Assert.Equal("0/2 0/2", PlayBattle(progress, other.sessionToken, true));
            Assert.Equal("1/2", progress.winsLabel.text);
            Assert.Equal(chestSize, rewardChest.sizeDelta);
            Assert.Equal("1/2 0/2", PlayBattle(OpenChallenge(), other.sessionToken, false));
            Assert.Equal("1/2", progress.lossesLabel.text);

            int gold = game.Player.PlayerProgress.Gold;
            PlayBattle(OpenChallenge(), other.sessionToken, true);
            Assert.Equal("2/2", progress.winsLabel.text);
            Assert.Equal(100, ChallengeProgressUI.pendingOneTimeReward.GoldAwarded);
            Assert.Equal(gold + 100, game.Player.PlayerProgress.Gold);
            Assert.Equal(MainMenuUI.ChallengesPage, game.Pmc.mainMenu.currentTierPage);
            Assert.True(progress.chestButton.activeSelf);

            game.Relogin();
            progress = OpenChallenge();
            Assert.Equal("2/2", progress.winsLabel.text);
            Assert.Equal("1/2", progress.lossesLabel.text);
            Assert.True(progress.chestButton.activeSelf);

            gold = game.Player.PlayerProgress.Gold;
            progress.OnOpenChestPress();
            ChestPopupUI chest = game.Pmc.mainMenu.chestPopupUI;
            OnlineGame.RunUntil(() => chest.currencyDisplay.activeSelf);
            Assert.Null(game.Player.ChallengeState.ChallengeId);
            Assert.False(progress.gameObject.activeSelf);
            int chestGold = int.Parse(chest.currencyLabel.text.Split(' ')[0]);
            chest.OnNextClick();
            chest.OnDraftPick(3);
            List<int> picked = new List<int>();
            for (int pick = 0; pick < 3; pick++)
            {
                Assert.True(chest.draftDisplay.activeSelf);
                picked.Add(chest.draftCards[pick].cardId);
                chest.OnDraftPick(pick);
            }
            Assert.Equal(picked[0], chest.cardDisplay.cardId);
            int received = Received(picked) + 3 * int.Parse(chest.cardQuantityLabel.text.Substring(1));
            game.RunUntilServed("/draftselection -> 200");
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.Gold == gold + chestGold);
            Assert.Equal(received, Received(picked));

            game.Relogin();
            Assert.Equal(gold + chestGold, game.Player.PlayerProgress.Gold);
            Assert.Equal(received, Received(picked));
        }

        int Received(List<int> cards)
        {
            return cards.Distinct().Sum(id => game.Player.HasCard(id) ? game.Player.GetCardById(id, false).TotalReceived : 0);
        }
    }
}
