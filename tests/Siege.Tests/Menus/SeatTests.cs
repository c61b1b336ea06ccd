/*
 * Checks that the offline scene's two seats keep separate state. Seat one's rune, chosen through
 * its own rune selection screen, reaches its battle profile while seat zero's rune stays
 * unchanged. Each seat's emote cooldown refuses only that seat's repeated press. Battle profiles
 * and HUDs are indexed by seat, so index 0 belongs to offline.Pmc and index 1 to pmcPlayer1.
 */
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Menus
{
    /// <summary>
    /// The two seats of the offline scene, each through its own menu and HUD.
    /// </summary>
    [Collection("Engine")]
    public class SeatTests
    {
        [Fact]
        public void SeatOneFightsWithTheRuneItChose()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                PlayerModelCoordinator seat1 = offline.Coordinator.pmcPlayer1;
                MetaRuleset rules = GameMaster.instance.MetaRuleset;
                // Raises seat one to the rune unlock level, so that pressing Battle opens rune
                // selection, as the next assert checks.
                seat1.player.PlayerProgress.Level = rules.RuneUnlockLevel;
                // Seat zero's rune before any change, kept to prove the choice below leaves it
                // alone.
                int seat0Rune = offline.Pmc.selectedRuneId;
                RuneSelectionUI runeSelection = seat1.mainMenu.runeSelectionUI;
                seat1.mainMenu.battleScreen.StartBattle();
                Assert.True(runeSelection.disabler.IsDisplayed);

                // The second season rune; entry 1 below is taken to list the runes in the same
                // order as RuneInfo.
                SeasonRuneInfo chosen = rules.SeasonRule.RuneInfo[1];
                RuneProgressEntryUI entry = runeSelection.entryContainer.GetComponentsInChildren<RuneProgressEntryUI>()[1];
                entry.OnRuneProgressPress();
                Assert.True(runeSelection.runeInfoPopup.selectButton.gameObject.activeSelf);
                runeSelection.runeInfoPopup.OnSelectPress();
                Assert.Equal(chosen.RuneId, seat1.selectedRuneId);
                Assert.Equal(seat0Rune, offline.Pmc.selectedRuneId);
                Assert.True(entry.runeSelectedGlow.activeSelf);

                runeSelection.OnBattlePress();
                // Context is checked for null first because it does not exist until the
                // coordinator builds the battle; the wait has a higher limit because starting a
                // battle takes many frames.
                OfflineGame.RunUntil(() => offline.Context != null && offline.Context.gameRunning, 3000);
                Assert.Equal(chosen.RuneId, offline.Context.playerProfiles[1].ActiveDeck.RuneId);
                Assert.Equal(seat0Rune, offline.Context.playerProfiles[0].ActiveDeck.RuneId);
            }
        }

        [Fact]
        public void EachSeatsEmoteIsRefusedOnlyByItsOwnCooldown()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                offline.StartBattle();
                GameplayUI hud0 = offline.Hud(0);
                GameplayUI hud1 = offline.Hud(1);
                EmoteButton emote0 = hud0.emoteButtonGrid.GetComponentsInChildren<EmoteButton>(true)[0];
                EmoteButton emote1 = hud1.emoteButtonGrid.GetComponentsInChildren<EmoteButton>(true)[0];

                // Each seat presses its first emote once, so each HUD must list exactly one active
                // emote of its own.
                emote0.OnEmotePress();
                emote1.OnEmotePress();
                Assert.Single(hud0.selfActiveEmotes);
                Assert.Single(hud1.selfActiveEmotes);

                // A second press from seat zero during its cooldown adds nothing, leaving one
                // active emote.
                emote0.OnEmotePress();
                Assert.Single(hud0.selfActiveEmotes);
            }
        }
    }
}
