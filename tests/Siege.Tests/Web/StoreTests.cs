/*
 * Shop purchases on the shared online game: gold bought with gems, a daily deal taken, and a gem
 * purchase the store refuses. Each is checked on the player's progress, and the log written since
 * the test began is checked for exceptions.
 */
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Web
{
    [Collection("Engine")]
    public class StoreTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public StoreTests(OnlineGame game)
        {
            this.game = game;
        }

        [Fact]
        public void GoldIsBoughtWithGems()
        {
            int mark = game.LogMark;
            new AwardTutorialGemsWebRequest().Send();
            // The wait is for at least 60 gems, the price the assertion below expects for the
            // first gold pack of 1000.
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.Gems >= 60);
            int gems = game.Player.PlayerProgress.Gems;
            int gold = game.Player.PlayerProgress.Gold;
            ShopUI.instance.PurchaseGold(0);
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.Gold == gold + 1000);
            // Exactly 60 gems are taken: for example, 100 gems before leaves 40.
            Assert.Equal(gems - 60, game.Player.PlayerProgress.Gems);
            Assert.DoesNotContain("Exception: ", game.LogSince(mark));
        }

        [Fact]
        public void DailyDealAfterTheAdIsBought()
        {
            int mark = game.LogMark;
            // The test relies on the first daily deal being of type AdFree, chosen with PopupCard
            // and then bought with PurchaseSlot.
            Assert.Equal(PurchaseType.AdFree, game.Player.StoreContents.DailyDeals[0].PurchaseType);
            ShopUI.instance.PopupCard(0);
            ShopUI.instance.PurchaseSlot();
            OnlineGame.RunUntil(() => game.Player.StoreContents.DailyDeals[0].Purchased);
            Assert.DoesNotContain("Exception: ", game.LogSince(mark));
        }

        [Fact]
        public void GemsAreNotGivenWhenTheStoreRefusesPayment()
        {
            int gems = game.Player.PlayerProgress.Gems;
            int mark = game.LogMark;
            ShopUI.instance.PurchaseGems(0);
            OnlineGame.RunUntil(() => game.LogSince(mark).Contains("Native alert"));
            // After the store's alert, 50 more frames give any late request time to reach the
            // server before its log is checked.
            for (int i = 0; i < 50; i++)
            {
                UnityEngine.EngineLoop.Step();
            }
            // No purchasegems request in the server's log, no outstanding purchase and an
            // unchanged gem count together show that the refusal went no further.
            Assert.DoesNotContain("purchasegems", game.ServerLog);
            Assert.False(GameMaster.instance.iapManager.OutstandingPurchaseExists());
            Assert.Equal(gems, game.Player.PlayerProgress.Gems);
        }
    }
}
