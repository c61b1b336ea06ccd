using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Web;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Menus
{
    /// <summary>
    /// The tutorial of a new player against the server stand-in, driven by the player's taps.
    /// </summary>
    [Collection("Engine")]
    public class TutorialTests
    {
        [Fact]
        public void NewPlayerPlaysTheFirstTutorialMatchToItsRecordedEnd()
        {
            using (OnlineGame game = new OnlineGame(true))
            {
                Assert.Equal(Tutorial.TutorialFirstMatch, game.Player.currentActiveTutorial);
                StartedGame.RunUntil(() => Battle() != null && Battle().gameRunning, 3000);
                Assert.IsType<TrainerGameCoordinator>(GameCoordinator.instance);
                GameSimulationContext context = Battle();
                GameplayUI hud = game.Pmc.gameplayUI;
                SiegeCameraControl camera = SiegeCameraControl.siegeCameras[0];

                // The opening tours both bases, then points the player back to their own; the
                // battle pauses on the first unit button once there is mana for it.
                StartedGame.RunUntil(() => TutorialUI.instance.GetComponentInChildren<UIPointer>() != null, 2500);
                StartedGame.RunUntil(() =>
                {
                    camera.ScrollDown();
                    return Time.timeScale == 0f;
                }, 500);

                // Two riflemen and two rocket launchers, each tapped when the battle pauses on its
                // button; a tap on a button still dark for want of mana is refused and tapped again.
                foreach (int slot in new[] { 0, 0, 1, 1 })
                {
                    Assert.True(hud.spawnButtons[slot].myButton.enabled);
                    StartedGame.RunUntil(() =>
                    {
                        hud.spawnButtons[slot].SpawnOnButtonPress();
                        return Time.timeScale == 1f;
                    }, 10);
                    StartedGame.RunUntil(() => Time.timeScale == 0f, 1500);
                }

                // The spell, staged from the hand and cast on the field, hands the battle over.
                StartedGame.RunUntil(() => hud.cardDisplays[0].interactable, 100);
                CastAndWin(hud, context, 0);
                StartedGame.RunUntil(() => game.ServerLog.Contains("/updatetutorial/" + (int)Tutorial.TutorialFirstMetagame + "/10 -> 200"));

                // Back in the menu the metagame tutorial goes on from step 10: its chest, then step 11;
                // the launch offer waits for the tutorial to end.
                EndGameUI end = hud.GetComponentInChildren<EndGameUI>(true);
                StartedGame.RunUntil(() => end.continueButton.activeSelf, 1000);
                end.OnContinuePress();
                StartedGame.RunUntil(() => game.Player.completedTutorialActions == 11);
                Assert.Equal(Tutorial.TutorialFirstMetagame, game.Player.currentActiveTutorial);
                Assert.NotNull(game.Player.PlayerProgress.CurrentChests[0]);
                Assert.True(game.Pmc.mainMenu.gameObject.activeInHierarchy);
                Assert.False(game.Pmc.mainMenu.launchCarousel.specialOfferContainer.activeSelf);
                Assert.Null(GameCoordinator.instance);

                // A restart logs in to the menu, not to the first match again.
                game.Relogin();
                Assert.Null(GameCoordinator.instance);
            }
        }

        [Fact]
        public void LastTapOfTheFirstMetagamePlaysTheSecondTutorialMatchToItsRecordedEnd()
        {
            using (OnlineGame game = new OnlineGame())
            {
                AtFirstMetagameStep(game, 34);
                Assert.Equal(Tutorial.TutorialFirstMetagame, TutorialUI.activeTutorial);

                // The tap on the battle button starts the second tutorial match, without the
                // kingdoms' bonuses or their panels.
                TutorialUI.instance.OnFauxButtonPress();
                StartedGame.RunUntil(() => Battle() != null && Battle().gameRunning, 3000);
                Assert.IsType<TrainerGameCoordinator>(GameCoordinator.instance);
                GameSimulationContext context = Battle();
                Assert.All(context.kingdomBonusFrameHandlers, handler => Assert.True(handler == null || handler.remainingBonusTimeMs == 0));
                Assert.False(game.Pmc.gameplayUI.playerKingdomBenefit.gameObject.activeSelf);
                Assert.False(game.Pmc.gameplayUI.opponentKingdomBenefit.gameObject.activeSelf);
                PlaySecondMatch(game.Pmc.gameplayUI, context);

                // The won match moves the player on to the second metagame tutorial.
                StartedGame.RunUntil(() => game.ServerLog.Contains("/updatetutorial/" + (int)Tutorial.TutorialSecondMetagame + "/42 -> 200"));
                Assert.Equal(Tutorial.TutorialSecondMetagame, TutorialUI.activeTutorial);
            }
        }

        /// <summary>
        /// Through the server's own routes: the first tutorial chest opened with the tutorial's
        /// gems, its new card put in the deck, and the first metagame at the step; a restart logs
        /// in there.
        /// </summary>
        internal static void AtFirstMetagameStep(OnlineGame game, int step)
        {
            string player = "api/player/" + game.Pmc.sessionToken;
            foreach (string route in new[] { "/awardtutorialchest/1", "/awardtutorialgems", "/openchest/0/True", "/swapcard/77/3", "/updatetutorial/" + (int)Tutorial.TutorialFirstMetagame + "/" + step })
            {
                game.Get(player + route);
            }
            game.Relogin();
        }

        /// <summary>
        /// After the timer's lesson, two riflemen, each tapped when the battle pauses on its
        /// button; then the barrage, staged from the hand and cast on the field.
        /// </summary>
        internal static void PlaySecondMatch(GameplayUI hud, GameSimulationContext context)
        {
            for (int i = 0; i < 2; i++)
            {
                StartedGame.RunUntil(() => Time.timeScale == 0f, 1000);
                hud.spawnButtons[0].SpawnOnButtonPress();
                Assert.Equal(1f, Time.timeScale);
            }
            StartedGame.RunUntil(() => Time.timeScale == 0f && hud.cardDisplays[2].interactable, 1500);
            CastAndWin(hud, context, 2);
        }

        /// <summary>
        /// The spell in the hand's slot, staged and cast on the field, hands the battle over;
        /// siege units, tapped as they come, win it.
        /// </summary>
        static void CastAndWin(GameplayUI hud, GameSimulationContext context, int slot)
        {
            hud.cardDisplays[slot].PlayCard();
            hud.PlayfieldClicked(SiegeCameraControl.siegeCameras[0].theCamera.WorldToScreenPoint(new Vector3(0f, 0f, 10f)));
            Assert.Equal(1f, Time.timeScale);
            Assert.False(TutorialUI.instance.InBattleHandholdingMode());
            StartedGame.RunUntil(() =>
            {
                hud.spawnButtons[3].SpawnOnButtonPress();
                return context.gameComplete;
            }, 15000);
            Assert.Equal(WinningPlayer.Player0, context.winner);
        }

        internal static GameSimulationContext Battle()
        {
            return GameCoordinator.instance != null ? GameCoordinator.instance.gameSimulationContext : null;
        }
    }
}
