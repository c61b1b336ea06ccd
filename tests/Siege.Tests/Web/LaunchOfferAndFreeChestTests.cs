using Dalvodor.Siege.Game;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The client against the server stand-in on a copy of data/ whose free chests come with no
    /// wait.
    /// </summary>
    public sealed class NoFreeChestWaitGame : ChangedRulesGame
    {
        public NoFreeChestWaitGame() : base("meta.json", meta => meta["ChestRewardRuleset"]["FreeChestMinutes"] = 0)
        {
        }
    }

    [Collection("Engine")]
    public class LaunchOfferAndFreeChestTests : IClassFixture<NoFreeChestWaitGame>
    {
        readonly OnlineGame game;

        public LaunchOfferAndFreeChestTests(NoFreeChestWaitGame fixture)
        {
            game = fixture.Game;
        }

        /// <summary>
        /// The launch offer shows at login, and the card of the day waits until it is closed.
        /// </summary>
        [Fact]
        public void CardOfTheDayShowsOnceTheLaunchOfferIsClosed()
        {
            SpecialOfferCarouselUI launch = game.Pmc.mainMenu.launchCarousel;
            CardOfTheDayUI cardOfTheDay = game.Pmc.mainMenu.cardOfTheDayUI;
            OnlineGame.RunUntil(() => game.Pmc.cardOfTheDayInfo != null);
            Assert.True(launch.specialOfferContainer.activeSelf);
            Assert.False(cardOfTheDay.popupHandler.IsDisplayed);

            // A player of the level the card of the day asks for.
            game.Player.PlayerProgress.Level = GameMaster.instance.BattleRuleset.MatchRuleset.CardOfTheDayMinPlayerDisplayLevel;
            launch.HideSpecialOffer();
            Assert.True(cardOfTheDay.popupHandler.IsDisplayed);
        }

        /// <summary>
        /// A free chest opened leaves one; the next comes at once, and the server's ping brings it
        /// to the battle screen's label.
        /// </summary>
        [Fact]
        public void FreeChestThatComesShowsOnTheBattleScreen()
        {
            BattleScreenUI screen = game.Pmc.mainMenu.battleScreen;
            screen.OpenFreeChest();
            OnlineGame.RunUntil(() => game.Pmc.mainMenu.chestPopupUI.currencyDisplay.activeSelf);
            game.Pmc.mainMenu.chestPopupUI.CloseUI();
            OnlineGame.RunUntil(() => screen.freeChestLabel.text == "1");

            game.RunUntilServed("/ping -> 200");
            OnlineGame.RunUntil(() => screen.freeChestLabel.text == "2");
        }
    }
}
