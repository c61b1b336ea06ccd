using System.Linq;
using Dalvodor.Siege.Game;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The client against the server stand-in on a copy of data/ whose free chests come with no
    /// wait, whose runes are chosen from the first level and whose new players hold the rune points
    /// of two runes' first level.
    /// </summary>
    public sealed class ChestAndRuneGame : ChangedRulesGame
    {
        public ChestAndRuneGame() : base("meta.json", meta =>
        {
            meta["ChestRewardRuleset"]["FreeChestMinutes"] = 0;
            meta["RuneUnlockLevel"] = 0;
            meta["SeasonRule"]["StartingRunePointsByTier"][0] = 100;
        })
        {
        }
    }

    [Collection("Engine")]
    public class ChestAndRuneTests : IClassFixture<ChestAndRuneGame>
    {
        readonly OnlineGame game;

        public ChestAndRuneTests(ChestAndRuneGame fixture)
        {
            game = fixture.Game;
        }

        /// <summary>
        /// Two free chests open one after the other from the battle screen; each one's gold shows
        /// in the chest popup and is the player's, after a relogin too.
        /// </summary>
        [Fact]
        public void FreeChestsOpenFromTheBattleScreen()
        {
            ChestPopupUI chest = game.Pmc.mainMenu.chestPopupUI;
            int gold = game.Player.PlayerProgress.Gold;
            for (int i = 0; i < 2; i++)
            {
                game.Pmc.mainMenu.battleScreen.OpenFreeChest();
                OnlineGame.RunUntil(() => chest.currencyDisplay.activeSelf);
                gold += int.Parse(chest.currencyLabel.text.Split(' ')[0]);
                chest.CloseUI();
            }
            Assert.Equal(gold, game.Player.PlayerProgress.Gold);

            game.Relogin();
            Assert.Equal(gold, game.Player.PlayerProgress.Gold);
        }

        /// <summary>
        /// A new player's rune points pay for the first level of two runes, upgraded from the rune
        /// popup before a battle; a third upgrade, short of points, is refused. The popup shows the
        /// rune to be chosen, and the levels come back after a relogin.
        /// </summary>
        [Fact]
        public void TwoRunesAreUpgradedWithTheStartingRunePoints()
        {
            game.Pmc.mainMenu.battleScreen.StartBattle();
            RuneSelectionUI runes = game.Pmc.mainMenu.runeSelectionUI;
            Upgrade(runes, 0);
            Upgrade(runes, 1);
            Upgrade(runes, 0);
            // The refused upgrade's popup showed the first rune unlocked to be chosen, and no points.
            Assert.True(runes.runeInfoPopup.selectButton.gameObject.activeSelf);
            Assert.Equal("0", runes.runeInfoPopup.runePointsLabel.text);
            Assert.Equal(0, game.Player.Season.RunePoints);
            Assert.Equal(new[] { true, false, false }, runes.entryContainer.GetComponentsInChildren<RuneProgressEntryUI>()[0].blipCenters.Select(blip => blip.activeSelf));
            runes.Hide();

            game.Relogin();
            Assert.Equal(new[] { 0, 0 }, new[] { 1, 6 }.Select(id => game.Player.Season.Runes.Single(rune => rune.RuneId == id).Level));
        }

        void Upgrade(RuneSelectionUI runes, int entry)
        {
            runes.entryContainer.GetComponentsInChildren<RuneProgressEntryUI>()[entry].OnRuneProgressPress();
            runes.runeInfoPopup.OnUpgradePress();
            game.RunUntilServed("/upgraderune/");
            OnlineGame.RunUntil(() => GameMaster.instance.OutstandingQueuedRequests == 0);
        }
    }
}
