using System;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Battle;
using Xunit;

namespace Siege.Tests.Rules
{
    [Collection("Engine")]
    public class ServerRulesTests
    {
        /// <summary>
        /// The unit of card 79 stands, shoots down an enemy in its range and decays away over
        /// the seconds its health and decay rate give it.
        /// </summary>
        [Fact]
        public void CardSeventyNinesUnitLivesFightsAndDecaysAway()
        {
            Battlefield battle = new Battlefield(RulesData.Battle());
            GameSimulationContext context = battle.context;
            Unit post = context.unitFactory.SpawnUnitOnFieldUnrestricted(0, 55, new Vector2Fixed(0, -20000));
            Unit intruder = context.unitFactory.SpawnUnitOnFieldUnrestricted(1, 49, new Vector2Fixed(0, -14000));

            battle.RunSeconds(8);
            Assert.False(intruder.Alive);
            Assert.True(post.Alive);

            battle.RunSeconds(27);
            Assert.False(post.Alive);
        }

        /// <summary>
        /// The card info panel shows a card's stats as the battle rules give them: its unit's
        /// health and damage, and how many units it brings.
        /// </summary>
        [Fact]
        public void CardInfoPanelShowsTheStatsOfTheBattleRules()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                CardInfoPanelUI panel = offline.Menu.infoPanel;
                panel.InitializeCardUI(new PublicCard { CardId = 70, Level = 0 }, true);
                string[] lines = panel.statsLabel.text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(new[] { "160", "18", "4" }, Array.ConvertAll(lines, line => line.Substring(line.LastIndexOf(' ') + 1)));
            }
        }
    }
}
