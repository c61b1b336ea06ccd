/*
 * Drives an offline two-seat battle through seat 0's GameplayUI as a player would, by pressing
 * spawn buttons, dropping hand cards on the field and choosing emotes, then checks that the
 * simulation context and both seats' HUDs respond. Each test builds its own OfflineGame in a using
 * block and starts the battle. It advances the engine with OfflineGame.RunUntil, which takes a
 * condition and a bound. Mana reads what a seat can still spend, and EndScreen finds the
 * end-of-game panel even while it is inactive. The xUnit "Engine" collection keeps these tests
 * from running in parallel with each other.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Hud
{
    /// <summary>
    /// An offline battle shown through both seats' GameplayUI, played through seat 0's HUD.
    /// </summary>
    [Collection("Engine")]
    public class HudBattleTests
    {
        /// <summary>
        /// Available mana is total minus spent; for example, 6.5 total with 4 spent gives 2.5.
        /// </summary>
        static float Mana(GameSimulationContext context, int seat)
        {
            return context.manaManager.GetPlayerManaFloat(seat) - context.manaManager.GetPlayerSpentManaFloat(seat);
        }

        static EndGameUI EndScreen(GameplayUI hud)
        {
            // Passing true includes inactive children, so the panel is found before the game's end
            // shows it.
            return hud.GetComponentInChildren<EndGameUI>(true);
        }

        [Fact]
        public void TheUnitButtonsShowTheDeckAndOneSpawnsItsUnitWithAVisualizer()
        {
            using (OfflineGame battle = new OfflineGame())
            {
                battle.StartBattle();
                GameSimulationContext context = battle.Context;
                GameplayUI hud = battle.Hud(0);
                // This is the live list of seat 0's units, so its count rises as spawns land
                // without a second lookup.
                List<Unit> units = context.unitTracker.activePlayerUnits[0];
                int before = units.Count;
                int troops = context.playerProfiles[0].ActiveDeck.TroopCards.Length;
                // The buttons must show the dealer's troop slots in slot order, with one button
                // for each troop card of the active deck.
                Assert.Equal(Enumerable.Range(0, troops).Select(slot => context.deckDealer.GetUnitInSlot(0, slot)), hud.spawnButtons.Select(b => b.unitId));

                hud.spawnButtons[0].SpawnOnButtonPress();
                // A spawn is not immediate, so the engine runs until the list grows; the last unit
                // is then the one just spawned.
                OfflineGame.RunUntil(() => units.Count > before, 500);

                Assert.NotNull(units[units.Count - 1].unitVisualizer);
            }
        }

        [Fact]
        public void AHandCardDroppedOnTheFieldIsPlayedAndItsSlotRefilled()
        {
            using (OfflineGame battle = new OfflineGame())
            {
                battle.StartBattle();
                GameplayUI hud = battle.Hud(0);
                // Waits until mana covers at least one hand card, because a card played without
                // mana sends nothing.
                OfflineGame.RunUntil(() => hud.cardDisplays.Any(card => card.HaveManaForCard()), 500);
                CardUI card = hud.cardDisplays.First(c => c.HaveManaForCard());
                int played = card.cardId;
                float mana = Mana(battle.Context, 0);
                Camera camera = battle.Coordinator.sceneUIFactory.gameCamera;

                card.PlayCard();
                // Clicking the playfield at the screen point of world position (0, 0, -30) drops
                // the selected card there.
                hud.PlayfieldClicked(camera.WorldToScreenPoint(new Vector3(0f, 0f, -30f)));
                // The display object stays bound to its slot, so a new cardId on the same object
                // shows that the slot was refilled.
                OfflineGame.RunUntil(() => card.cardId != played, 500);

                Assert.True(Mana(battle.Context, 0) < mana);
                // The refilled display must match what the deck dealer now holds in that display's
                // slot.
                Assert.Equal(card.cardId, battle.Context.deckDealer.GetCardInSlot(0, card.cardIndex));
            }
        }

        [Fact]
        public void UnitButtonsAndHandCardsSendNothingUntilManaAllows()
        {
            using (OfflineGame battle = new OfflineGame())
            {
                battle.StartBattle();
                EngineLoop.Step();
                GameSimulationContext context = battle.Context;
                GameplayUI hud = battle.Hud(0);
                // Pressing the cheapest button first spends mana, so that a dearer button and an
                // unaffordable hand card can be found below.
                SpawnUnitButton cheapest = hud.spawnButtons.OrderBy(b => context.cardFactory.GetCardManaCost(b.unitId, 0)).First();
                cheapest.SpawnOnButtonPress();
                // Waits until the spent-mana reading is 0 again, so the later check that nothing
                // was spent starts from 0.
                OfflineGame.RunUntil(() => context.manaManager.GetPlayerSpentManaFloat(0) == 0f, 100);
                EngineLoop.Step();
                // First throws if no button costs more than the mana now available, so this step
                // relies on the spend above.
                SpawnUnitButton button = hud.spawnButtons.First(b => context.cardFactory.GetCardManaCost(b.unitId, 0) > Mana(context, 0));
                CardUI card = hud.cardDisplays.First(c => !c.HaveManaForCard());
                List<Unit> units = context.unitTracker.activePlayerUnits[0];
                int before = units.Count;

                button.SpawnOnButtonPress();
                card.PlayCard();
                hud.PlayfieldClicked(battle.Coordinator.sceneUIFactory.gameCamera.WorldToScreenPoint(new Vector3(0f, 0f, -30f)));
                // Right after the presses, neither the refused button nor the refused card may
                // have spent anything.
                Assert.Equal(0f, context.manaManager.GetPlayerSpentManaFloat(0));
                OfflineGame.RunUntil(() => Mana(context, 0) >= context.cardFactory.GetCardManaCost(button.unitId, 0), 1000);
                // Mana now covers the button, yet the unit count is unchanged, so the refused
                // press was not queued to run later.
                Assert.Equal(before, units.Count);

                EngineLoop.Step();
                button.SpawnOnButtonPress();
                // Pressed again once mana allows, the same button now spawns a unit.
                OfflineGame.RunUntil(() => units.Count > before, 500);
            }
        }

        [Fact]
        public void TheEndScreenShowsEachSeatItsResult()
        {
            using (OfflineGame battle = new OfflineGame())
            {
                battle.StartBattle();
                GameplayUI hud = battle.Hud(0);
                int press = 0;

                OfflineGame.RunUntil(() =>
                {
                    // Each check presses the next button in turn, cycling through all of them,
                    // until the game reports completion.
                    hud.spawnButtons[press++ % hud.spawnButtons.Length].SpawnOnButtonPress();
                    return battle.Context.gameComplete;
                }, 13000);

                // Seat 0's steady spawning must win the match, so seat 0's end screen shows Win
                // and seat 1's shows Lose.
                Assert.Equal(WinningPlayer.Player0, battle.Context.winner);
                Assert.Equal(EndGameUI.WinState.Win, EndScreen(hud).winState);
                Assert.Equal(EndGameUI.WinState.Lose, EndScreen(battle.Hud(1)).winState);
                Assert.True(EndScreen(hud).gameObject.activeInHierarchy);
            }
        }

        [Fact]
        public void ATieAtTheTimeLimitGoesToSuddenDeathThenADraw()
        {
            using (OfflineGame battle = new OfflineGame())
            {
                battle.StartBattle();
                GameSimulationContext context = battle.Context;
                MatchRuleset match = context.ruleset.MatchRuleset;
                GameplayUI hud = battle.Hud(0);

                // Nobody spawns, so the seats stay tied; the game runs to two seconds of game time
                // past the match's time limit.
                OfflineGame.RunUntil(() => context.GameTimeSpan.TotalMilliseconds >= match.TimeLimit + 2000, 10000);

                // Two seconds into overtime, the banner is visible, the timer bar uses its
                // sudden-death color and the timer text begins with "00:5".
                Assert.True(hud.overtimeBanner.alpha > 0f);
                Assert.Equal(hud.gameplayTimerUI.suddenDeathColor, hud.gameplayTimerUI.timerFill.color);
                Assert.StartsWith("00:5", hud.gameTime.text);

                // With no spawns, sudden death ends without a winner, and both seats show Draw.
                OfflineGame.RunUntil(() => context.gameComplete, 4000);
                Assert.Equal(EndGameUI.WinState.Draw, EndScreen(hud).winState);
                Assert.Equal(EndGameUI.WinState.Draw, EndScreen(battle.Hud(1)).winState);
            }
        }

        [Fact]
        public void AnEmoteButtonShowsTheEmoteAndClosesTheGrid()
        {
            using (OfflineGame battle = new OfflineGame())
            {
                battle.StartBattle();
                GameplayUI hud = battle.Hud(0);

                // Opening the selector shows the grid; pressing its first emote adds exactly one
                // active emote for this seat and hides the grid.
                hud.OnEmoteSelectionPress();
                Assert.True(hud.emoteButtonGrid.gameObject.activeInHierarchy);
                hud.emoteButtonGrid.GetComponentsInChildren<EmoteButton>()[0].OnEmotePress();

                Assert.Single(hud.selfActiveEmotes);
                Assert.False(hud.emoteButtonGrid.gameObject.activeInHierarchy);
            }
        }
    }
}
