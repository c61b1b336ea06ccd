using System;
using Dalvodor.Siege.Game;
using Xunit;

namespace Siege.Tests.Web
{
    [Collection("Engine")]
    public class StoreOfferTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public StoreOfferTests(OnlineGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// The shop shows the tier bundle and the offers the server made, and buying either is
        /// refused by the store, which is never paid: nothing reaches the server.
        /// </summary>
        [Fact]
        public void TierBundleAndOfferShowInTheShopAndTheirPurchaseIsRefused()
        {
            ShopUI shop = ShopUI.instance;
            Assert.True(shop.tierBundleContainer.activeSelf);
            Assert.True(game.Pmc.mainMenu.ShopHasBundleOffer);
            Assert.Equal("5,000", shop.tierBundleGoldAmt.text);
            shop.OnScrollToComplete();
            SpecialOfferUI offer = shop.specialOfferCarouselA.offerUIs[0];
            Assert.True(shop.specialOfferCarouselA.specialOfferContainer.activeSelf);
            Assert.True(offer.gameObject.activeSelf);
            Assert.True(GameMaster.instance.gemStorePrices.ContainsKey(offer.productId));

            int gems = game.Player.PlayerProgress.Gems;
            Refused(shop.OnTierBundlePurchasePress);
            Refused(offer.OnPurchasePress);
            // A refused offer leaves its carousel open to another press.
            Refused(offer.OnPurchasePress);
            Assert.DoesNotContain("/api/purchase", game.ServerLog);
            Assert.Equal(gems, game.Player.PlayerProgress.Gems);
        }

        void Refused(Action press)
        {
            int mark = game.LogMark;
            press();
            OnlineGame.RunUntil(() => game.LogSince(mark).Contains("Native alert"));
            Assert.False(GameMaster.instance.iapManager.OutstandingPurchaseExists());
        }
    }
}
