using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Tests.Coordinators;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// Menu screens whose jobs go through the server: the shop's chests and gold, news and the
    /// inbox, the card of the day's deal, and the rating prompt after a won battle.
    /// </summary>
    [Collection("Engine")]
    public class MenuScreenOnlineTests : IClassFixture<OnlineGame>
    {
        /// <summary>
        /// The icons' flight and the count into the header, in frames.
        /// </summary>
        const int headerCountFrames = 80;

        readonly OnlineGame game;

        public MenuScreenOnlineTests(OnlineGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// Gems to buy with: the tutorial's award, which the server gives once a player.
        /// </summary>
        void AwardGems()
        {
            new AwardTutorialGemsWebRequest().Send();
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.Gems >= 60);
        }

        [Fact]
        public void ShopChestOpensItsPopupAndIsBought()
        {
            AwardGems();
            ShopUI shop = ShopUI.instance;
            Assert.Equal(GameMaster.instance.MetaRuleset.GetChestIDByName("Medium"), shop.chestUIItems[0].chestId);
            int gems = game.Player.PlayerProgress.Gems;
            int cost = game.Player.PlayerProgress.GetChestCost(GameMaster.instance.MetaRuleset, shop.chestUIItems[0].chestId);
            Assert.Equal(cost.ToString("N0"), shop.chestUIItems[0].gemCostText.text);

            shop.OpenChestPopup(0);
            Assert.True(shop.chestPopup.disabler.IsDisplayed);
            Assert.Equal(cost.ToString("N0"), shop.chestPopup.gemCostLabel.text);
            shop.chestPopup.OnBuyPress();
            Assert.False(shop.chestPopup.disabler.IsDisplayed);
            // The price is taken, and the chest may hold gems of its own.
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.Gems < gems);
            int chestGems = GameMaster.instance.MetaRuleset.GetChestById(shop.chestUIItems[0].chestId).GemsForTier(game.Player.PlayerProgress.Tier);
            Assert.Contains(game.Player.PlayerProgress.Gems, new[] { gems - cost, gems - cost + chestGems });
            Assert.True(game.Pmc.mainMenu.chestPopupUI.disabler.IsDisplayed);
        }

        [Fact]
        public void HeaderShowsTheGoldHeldAfterAGoldPurchase()
        {
            AwardGems();
            int gold = game.Player.PlayerProgress.Gold;
            ShopUI.instance.PurchaseGold(0);
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.Gold == gold + 1000);
            HeaderStatAnimationUI header = game.Pmc.mainMenu.headerUI;
            for (int frame = 0; frame < headerCountFrames; frame++)
            {
                EngineLoop.Step();
                Assert.True(int.Parse(header.goldLabel.text, System.Globalization.NumberStyles.AllowThousands) <= gold + 1000);
            }
            Assert.Equal((gold + 1000).ToString("N0"), header.goldLabel.text);
            Assert.Equal(game.Player.PlayerProgress.Gems.ToString("N0"), header.gemLabel.text);
        }

        /// <summary>
        /// The inbox holds the day's login reward and an invitation from another player's clan:
        /// the reward is accepted and the invitation declined, each through its item's button.
        /// </summary>
        [Fact]
        public void NewsShowsAndInboxMessagesAreAcceptedAndDeclined()
        {
            string token = game.LoginOtherDevice("menu-inviter").sessionToken;
            game.Get("api/player/" + token + "/awardtutorialgems");
            game.Post("api/clans/createclan/" + token, new Dictionary<string, string>
            {
                { "clanName", "Inviters" }, { "locationType", "International" }, { "location", "_International" }, { "clanDesc", "d" }, { "icon", "0" },
                { "background", "0" }, { "border", "0" }, { "minTier", "0" }, { "recruitment", "Open" }, { "useGems", "true" }
            });
            game.Post("api/clans/sendmessage/" + token, new Dictionary<string, string>
            {
                { "message", JsonConvert.SerializeObject(new ClanMessage { messageType = ClanMessageType.InvitePlayer, TargetPlayerId = game.Player.PublicProfileID }) }
            });
            new ProcessActionQueueWebRequest().Send();
            OnlineGame.RunUntil(() => game.Player.Inbox.entries.Any(entry => entry.EntryType == InboxEntryType.ClanInvite));
            OnlineGame.RunUntil(() => game.Pmc.mainMenu.newsFetched);

            BattleScreenUI battleScreen = game.Pmc.mainMenu.battleScreen;
            NewsUI news = battleScreen.newsUI;
            battleScreen.OpenNews();
            EngineLoop.Step();
            Assert.Contains(news.newsContentContainer.GetComponentsInChildren<NewsItem>(), item => item.HeadLine.text.Length > 0);
            NewsItem[] inbox = news.inboxContentContainer.GetComponentsInChildren<NewsItem>();
            NewsItem reward = inbox.Single(item => item.goldRewardText.transform.parent.gameObject.activeSelf);
            NewsItem invite = inbox.Single(item => item.Button2Disabler.activeSelf);
            PlayerInboxEntry rewardEntry = game.Player.Inbox.entries.Single(entry => entry.EntryType == InboxEntryType.DailyLoginBonus);
            Assert.Equal(rewardEntry.GoldAward.ToString("N0"), reward.goldRewardText.text);

            int gold = game.Player.PlayerProgress.Gold;
            reward.DoButton();
            OnlineGame.RunUntil(() => game.Player.Inbox.entries.Count == 1);
            Assert.Equal(gold + rewardEntry.GoldAward, game.Player.PlayerProgress.Gold);
            invite.DoButton2();
            OnlineGame.RunUntil(() => game.Player.Inbox.entries.Count == 0 && news.inboxContentContainer.GetComponentsInChildren<NewsItem>().Length == 0);
            Assert.True(string.IsNullOrEmpty(game.Player.ClanID));
        }

        [Fact]
        public void CardOfTheDayPopupShowsTheDealOfItsCard()
        {
            OnlineGame.RunUntil(() => game.Pmc.cardOfTheDayInfo != null);
            // A player of the level the card of the day asks for.
            game.Player.PlayerProgress.Level = GameMaster.instance.BattleRuleset.MatchRuleset.CardOfTheDayMinPlayerDisplayLevel;
            CardOfTheDayUI cardOfTheDay = game.Pmc.mainMenu.cardOfTheDayUI;
            cardOfTheDay.Show(game.Pmc.cardOfTheDayInfo);
            Assert.True(cardOfTheDay.popupHandler.IsDisplayed);
            Assert.True(cardOfTheDay.cardOfDayDealNotification.gameObject.activeSelf);
        }

        /// <summary>
        /// A player whom the rules would ask for a rating once a battle of this session is won:
        /// the relay battle is won, and back in the menu the prompt shows.
        /// </summary>
        [Fact]
        public void RatingPromptShowsAfterAWonBattle()
        {
            GameMaster.instance.MetaRuleset.askReviewRuleset = new ReviewAskCriteriaRules { MinimumWinsSession = 1 };
            using (RelayOpponent opponent = new RelayOpponent(game, "menu-rating"))
            {
                GameMaster.instance.LoadBattleRelayScene(false, null);
                OnlineGame.RunUntil(() => GameCoordinator.instance is BattleRelayGameCoordinator
                    && ((BattleRelayGameCoordinator)GameCoordinator.instance).state >= BattleRelayGameCoordinator.CoordinatorState.WaitingForOpponent);
                BattleRelayGameCoordinator coordinator = (BattleRelayGameCoordinator)GameCoordinator.instance;
                opponent.Join();
                OnlineGame.RunUntil(() => coordinator.gameSimulationContext != null && coordinator.gameSimulationContext.simulationManager.LockStepTurnID >= 5);
                opponent.ReportEnd(coordinator.gameSimulationContext.simulationManager.LockStepTurnID, opponent.index == 0 ? WinningPlayer.Player1 : WinningPlayer.Player0);
                OnlineGame.RunUntil(() => game.Pmc.gameplayUI.GetComponentInChildren<EndGameUI>(true).gameObject.activeInHierarchy);
            }
            Assert.Equal(1, SocialManager.instance.GamesWonThisSession);
            // Past the first win, which asks for push notifications instead.
            game.Player.Stats.Wins = 2;
            int mark = game.LogMark;
            game.Pmc.gameplayUI.RestartGameClick();
            OnlineGame.RunUntil(() => game.LogSince(mark).Contains("Native alert"));
            Assert.False(SocialManager.instance.isReadyForRatingPrompt);
        }
    }
}
