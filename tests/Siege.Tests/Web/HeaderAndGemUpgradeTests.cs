using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The client against the server stand-in on a copy of data/ whose first card upgrade completes
    /// an achievement that pays gold, and whose cards reach their second level with no copies.
    /// </summary>
    public sealed class HeaderAndGemUpgradeGame : ChangedRulesGame
    {
        public HeaderAndGemUpgradeGame() : base("meta.json", meta =>
        {
            JToken upgradeA = meta["AchievementRules"].First(rule => (string)rule["Id"] == "UpgradeA");
            upgradeA["NumberToComplete"] = 1;
            upgradeA["GoldReward"] = 25;
            upgradeA["GemReward"] = 0;
            foreach (JProperty rarity in meta["CardLevelCounts"])
            {
                rarity.Value[2] = 0;
            }
        })
        {
        }
    }

    [Collection("Engine")]
    public class HeaderCountTests : IClassFixture<HeaderAndGemUpgradeGame>
    {
        readonly OnlineGame game;

        public HeaderCountTests(HeaderAndGemUpgradeGame fixture)
        {
            game = fixture.Game;
        }

        /// <summary>
        /// The player gives two cards to a clan member's request, rewarded through the action
        /// queue, then upgrades a card, which completes an achievement that pays gold: each time
        /// the header counts up and ends on the player's totals.
        /// </summary>
        [Fact]
        public void HeaderEndsOnThePlayersTotalsAfterDonationsAndAnAchievement()
        {
            string token = game.Pmc.sessionToken;
            game.Get("api/player/" + token + "/awardtutorialchest/1");
            game.Get("api/player/" + token + "/awardtutorialgems");
            game.Get("api/player/" + token + "/openchest/0/True");
            game.Relogin();
            Clan clan;
            string founder = game.FoundClan("header-founder", "Counters", "_International", out clan);
            game.JoinClan(clan);
            ClanHubUI hub = game.Pmc.mainMenu.clanScreen.clanHub;
            game.Pmc.mainMenu.clanScreen.ShowClanHub();
            game.Post("api/clans/sendmessage/" + founder, new Dictionary<string, string> { { "message", JsonConvert.SerializeObject(new ClanMessage { messageType = ClanMessageType.DonationRequest, CardRequest = 70 }) } });
            OnlineGame.RunUntil(() => hub.GetComponentsInChildren<DonationRequestMessageUI>().Any(r => r.donateButton.activeSelf));
            DonationRequestMessageUI request = hub.GetComponentsInChildren<DonationRequestMessageUI>().Single();
            request.DonatePress();
            request.DonatePress();
            OnlineGame.RunUntil(() => game.Pmc.clanMessages.Count(m => m.targetClanMessageId == request.id) == 2);
            new ServerPingWebRequest().Send();
            OnlineGame.RunUntil(() => game.Player.Stats.TotalDonated == 2);
            AssertHeaderSettlesOnThePlayersTotals();

            int cardId = game.Player.Decks[game.Player.CurrentDeck].SpellCards[0];
            game.Pmc.mainMenu.deckBuilder.spellTabUI.GetDeckCard(cardId).OnCardPress();
            game.Pmc.mainMenu.infoPanel.UpgradeCard();
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.Achievements.Any(a => a.AchievementId == AchievementId.UpgradeA && a.Achieved));
            AssertHeaderSettlesOnThePlayersTotals();
        }

        /// <summary>
        /// An answer of the action queue with nothing in it holds no count back: the header is
        /// redrawn from the player as the answer comes.
        /// </summary>
        [Fact]
        public void EmptyActionQueueAnswerRedrawsTheHeaderAtOnce()
        {
            HeaderStatAnimationUI header = HeaderStatAnimationUI.instance;
            header.goldLabel.text = string.Empty;
            new ProcessActionQueueWebRequest().Send();
            OnlineGame.RunUntil(() => GameMaster.instance.OutstandingQueuedRequests == 0);
            Assert.Equal(game.Player.PlayerProgress.Gold.ToString("N0"), header.goldLabel.text);
        }

        void AssertHeaderSettlesOnThePlayersTotals()
        {
            HeaderStatAnimationUI header = HeaderStatAnimationUI.instance;
            EngineLoop.Run((int)((game.Pmc.mainMenu.pageScrollDuration * 2f + header.countDuration) / EngineLoop.step) + 5);
            Assert.Equal(game.Player.PlayerProgress.Gold.ToString("N0"), header.goldLabel.text);
            Assert.Equal(game.Player.PlayerProgress.Gems.ToString("N0"), header.gemLabel.text);
            Assert.Equal(game.Player.PlayerProgress.Experience.ToString("N0"), header.xpLabel.text);
        }
    }

    [Collection("Engine")]
    public class GemUpgradeTests : IClassFixture<HeaderAndGemUpgradeGame>
    {
        readonly OnlineGame game;

        public GemUpgradeTests(HeaderAndGemUpgradeGame fixture)
        {
            game = fixture.Game;
        }

        /// <summary>
        /// A card upgrade short of gold offers gems for the gold: refused while the player holds
        /// too few, no upgrade asked; once the player has them, taking them upgrades the card.
        /// </summary>
        [Fact]
        public void CardShortOfGoldIsUpgradedWithGemsAndRefusedWithoutThem()
        {
            PurchaseCoinsForGemsPopup gemsPopup = PurchaseCoinsForGemsPopup.instance;
            int cardId = game.Player.Decks[game.Player.CurrentDeck].SpellCards[0];
            game.Pmc.mainMenu.deckBuilder.spellTabUI.GetDeckCard(cardId).OnCardPress();
            game.Pmc.mainMenu.infoPanel.UpgradeCard();
            Assert.True(gemsPopup.disabler.IsDisplayed);
            gemsPopup.UseGemsButtonClick();
            Assert.True(NotEnoughGemsPopup.instance.disabler.IsDisplayed);
            NotEnoughGemsPopup.instance.CloseWindow();

            new AwardTutorialGemsWebRequest().Send();
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.Gems > 0);
            int gems = game.Player.PlayerProgress.Gems;
            gemsPopup.UseGemsButtonClick();
            OnlineGame.RunUntil(() => game.Player.GetCardById(cardId, false).Level == 1);
            Assert.Equal(gems - int.Parse(gemsPopup.gemsText.text), game.Player.PlayerProgress.Gems);
            Assert.Single(game.ServerLog.Split('\n'), line => line.Contains("/levelupcard/"));
        }
    }
}
