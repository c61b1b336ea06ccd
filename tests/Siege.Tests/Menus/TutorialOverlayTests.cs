using System;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Web;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Menus
{
    /// <summary>
    /// The tutorial's click block and darkened frame over the menu, and its taps on the card
    /// upgrade window's close.
    /// </summary>
    [Collection("Engine")]
    public class TutorialOverlayTests
    {
        [Fact]
        public void ReturningPlayersMenuHasNoClickBlockOrDarkenedFrame()
        {
            using (OnlineGame game = new OnlineGame())
            {
                Assert.True(game.Pmc.mainMenu.gameObject.activeInHierarchy);
                Assert.False(TutorialUI.instance.clickBlock.activeInHierarchy);
                Assert.False(TutorialUI.instance.darkenFrameContainer.gameObject.activeInHierarchy);
            }
        }

        [Fact]
        public void FirstMetagameTappedTwiceOnEachUpgradeCloseRunsThroughTheSecondMatch()
        {
            using (OnlineGame game = new OnlineGame())
            {
                // As the first metagame tutorial leaves the player before the upgrades.
                TutorialTests.AtFirstMetagameStep(game, 24);
                TutorialUI tutorial = TutorialUI.instance;
                GameObject frame = tutorial.darkenFrameContainer.gameObject;
                PopupHandler levelUp = game.Pmc.mainMenu.cardLeveUpUI.disabler;
                int riflemenLevel = game.Player.GetCardById(70, false).Level;
                Assert.True(tutorial.clickBlock.activeSelf);

                // Each step tapped a second after it shows; the level-up window's close tapped
                // twice, 0.8 s apart.
                void Tap(Func<bool> ready, int taps = 1)
                {
                    StartedGame.RunUntil(ready);
                    for (int i = 0; i < taps; i++)
                    {
                        for (int frames = i == 0 ? 50 : 40; frames > 0; frames--)
                        {
                            EngineLoop.Step();
                        }
                        tutorial.OnFauxButtonPress();
                    }
                }
                Func<bool> highlighted = () => frame.activeSelf;
                Func<bool> levelUpShown = () => levelUp.IsDisplayed && frame.activeSelf;
                Tap(highlighted); // 24: the firebomb
                Tap(highlighted); // 25: its upgrade
                Tap(levelUpShown, 2); // 27: the level-up window's close
                Tap(() => tutorial.GetComponentInChildren<UIPointer>() != null); // 28: the warriors' tab
                Tap(highlighted); // 29: the riflemen
                Tap(highlighted); // 30: their upgrade
                Tap(levelUpShown, 2); // 32: the close, then 33: the battle page's button
                Tap(highlighted); // 34: the battle button
                Assert.False(levelUp.IsDisplayed);
                Assert.Equal(riflemenLevel + 1, game.Player.GetCardById(70, false).Level);
                Assert.False(tutorial.clickBlock.activeSelf);
                StartedGame.RunUntil(() => game.ServerLog.Contains("/updatetutorial/" + (int)Tutorial.TutorialSecondMatch + "/35 -> 200"));

                // The second match as with single taps: two riflemen, then the barrage.
                StartedGame.RunUntil(() => TutorialTests.Battle() != null && TutorialTests.Battle().gameRunning, 3000);
                TutorialTests.PlaySecondMatch(game.Pmc.gameplayUI, TutorialTests.Battle());
                StartedGame.RunUntil(() => game.ServerLog.Contains("/updatetutorial/" + (int)Tutorial.TutorialSecondMetagame + "/42 -> 200"));
            }
        }
    }
}
