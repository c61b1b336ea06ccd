/*
 * Runs a chest and a card upgrade through the shared online game. Each request is sent, and frames
 * run until the player shows the server's answer before the next step starts, because each step
 * needs the one before: a chest to unlock, gems to open it, and its gold to upgrade.
 */
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Web
{
    [Collection("Engine")]
    public class ProgressTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public ProgressTests(OnlineGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// The tutorial's chest: awarded, unlocked, opened with the tutorial's gems; then a card it
        /// gave is levelled up with the gold it gave.
        /// </summary>
        [Fact]
        public void ChestUnlocksAndOpensAndItsCardLevelsUp()
        {
            // The mark limits the exception check at the end to what this test wrote.
            int mark = game.LogMark;
            new AwardTutorialChestWebRequest().Send(2);
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.CurrentChests[0] != null);
            new StartUnlockChestWebRequest().Send(0);
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.CurrentChests[0].IsUnlocking);
            new AwardTutorialGemsWebRequest().Send();
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.Gems > 0);
            // Slot 0 is opened with the gems just awarded, and it empties once the server's answer
            // arrives.
            new OpenChestWebRequest().Send(0, true);
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.CurrentChests[0] == null);
            Assert.True(game.Player.PlayerProgress.Gold > 0);

            // Only a level 0 card is picked, so the wait for level 1 shows exactly one upgrade.
            Card card = game.Player.PlayerProgress.Cards.First(c => c.Level == 0 && c.CanUpgrade(GameMaster.instance.MetaRuleset));
            game.Pmc.mainMenu.infoPanel.InitializeCardUI(new PublicCard { CardId = card.CardId, Level = card.Level }, true);
            game.Pmc.mainMenu.infoPanel.UpgradeCard();
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.GetCardById(card.CardId, false).Level == 1);
            Assert.True(game.Player.PlayerProgress.Experience > 0);
            Assert.DoesNotContain("Exception: ", game.LogSince(mark));
        }
    }
}
