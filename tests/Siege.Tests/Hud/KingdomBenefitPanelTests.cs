/*
 * Starts a trainer fight with the player on a kingdom whose stats include "manaIncreasePerTick",
 * then checks that the HUD's player and opponent benefit panels track each side's kingdom bonus.
 * Seat 0 maps to the player panel and seat 1 to the opponent panel. For each seat the test records
 * the first simulation frame on which the bonus time reaches 0 and the first frame on which its
 * panel is inactive. It then bounds the gap between the two frames. Finally it leaves the battle
 * and waits for the local coordinator again.
 */
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.Start;
using Xunit;

namespace Siege.Tests.Hud
{
    /// <summary>
    /// The HUD's two kingdom benefit panels against the bonuses of the battle's kingdoms.
    /// </summary>
    [Collection("Engine")]
    public class KingdomBenefitPanelTests
    {
        /// <summary>
        /// The player on the mana kingdom against the first trainer, whose kingdom has another
        /// bonus: each panel shows its side's bonus, full from the match's start, and goes within a
        /// second of simulation time of that bonus's end.
        /// </summary>
        [Fact]
        public void InATrainerFightEachPanelShowsItsSidesBonusUntilTheBonusEnds()
        {
            using (OfflineGame offline = new OfflineGame())
            {
                BattleScenes.Register();
                offline.Pmc.SetPlayerKingdom(GameMaster.instance.BattleRuleset.Kingdoms.First(k => k.Stats.ContainsKey("manaIncreasePerTick")).KingdomId);
                offline.Menu.deckBuilder.FightTrainer();
                // The fight starts asynchronously, so the test waits for a trainer coordinator
                // whose simulation context exists and is running before reading anything from it.
                OfflineGame.RunUntil(() => GameCoordinator.instance is TrainerGameCoordinator && GameCoordinator.instance.gameSimulationContext != null && GameCoordinator.instance.gameSimulationContext.gameRunning, 1000);
                GameSimulationContext context = GameCoordinator.instance.gameSimulationContext;
                GameplayUI hud = GameMaster.instance.pmc.gameplayUI;
                KingdomBenefitUI[] panels = { hud.playerKingdomBenefit, hud.opponentKingdomBenefit };
                // The two bonus frame handlers must be of different types, so the panels are
                // checked against two distinct bonuses.
                Assert.NotEqual(context.kingdomBonusFrameHandlers[0].GetType(), context.kingdomBonusFrameHandlers[1].GetType());
                // -1 marks a seat whose event has not been seen yet; Min() over the array stays
                // negative until both seats have one.
                long[] bonusEnd = { -1, -1 };
                long[] panelEnd = { -1, -1 };
                for (int seat = 0; seat < 2; seat++)
                {
                    Assert.True(panels[seat].gameObject.activeSelf);
                    Assert.Same(SpriteManager.instance.kingdomBenefitIcons[context.playerProfiles[seat].CurrentKingdom], panels[seat].benefitIcon.sprite);
                    // At match start each panel shows its kingdom's icon and a full timer, to two
                    // decimal places.
                    Assert.Equal(1f, panels[seat].timerFill.fillAmount, 2);
                }

                OfflineGame.RunUntil(() =>
                {
                    for (int seat = 0; seat < 2; seat++)
                    {
                        // Only the first frame of each event is kept, so later polls do not move
                        // it.
                        if (bonusEnd[seat] < 0 && context.kingdomBonusFrameHandlers[seat].remainingBonusTimeMs == 0)
                        {
                            bonusEnd[seat] = context.lockstepSimulation.SimulationFrame;
                        }
                        if (panelEnd[seat] < 0 && !panels[seat].gameObject.activeSelf)
                        {
                            panelEnd[seat] = context.lockstepSimulation.SimulationFrame;
                        }
                    }
                    return panelEnd.Min() >= 0 && bonusEnd.Min() >= 0;
                }, 3000);
                for (int seat = 0; seat < 2; seat++)
                {
                    // The panel may hide on the bonus's own final frame or up to one second of
                    // frames later; at 20 frames per second, that is a gap of 0 to 20.
                    Assert.InRange(panelEnd[seat] - bonusEnd[seat], 0, context.lockstepSimulation.SimulationFramesPerSecond);
                }
                GameCoordinator.instance.LeaveBattle();
                // Waits for the local coordinator, so the battle is fully left before the
                // OfflineGame is disposed.
                OfflineGame.RunUntil(() => GameCoordinator.instance is LocalGameCoordinator, 300);
            }
        }
    }
}
