using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Menus
{
    [Collection("Engine")]
    public class LibrarySortTests
    {
        /// <summary>
        /// The sort button steps the library from mana cost to rarity, highest first, and back.
        /// Troops of the starting hand: 70 (Common, 3 mana) and 52 (Rare, 4 mana).
        /// </summary>
        [Fact]
        public void SortButtonCyclesTheLibraryBetweenCostAndRarity()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                DeckBuildingUI deckBuilder = offline.Menu.deckBuilder;
                offline.Menu.ScrollToDeckBuildingPage();
                EngineLoop.Run(30);
                Assert.True(CheapFirst(deckBuilder));

                deckBuilder.ToggleSort();
                Assert.Equal(CardSorting.Rarity, deckBuilder.currentSort);
                Assert.False(CheapFirst(deckBuilder));

                deckBuilder.ToggleSort();
                Assert.Equal(CardSorting.Cost, deckBuilder.currentSort);
                Assert.True(CheapFirst(deckBuilder));
            }
        }

        static bool CheapFirst(DeckBuildingUI deckBuilder)
        {
            return deckBuilder.warriorTabUI.GetLibraryCard(70).transform.GetSiblingIndex() < deckBuilder.warriorTabUI.GetLibraryCard(52).transform.GetSiblingIndex();
        }
    }
}
