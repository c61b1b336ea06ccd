using System;
using System.Collections.Generic;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// What runs beside the menus once logged in: pings, device events, the push token, the app
    /// rating, achievement rewards and navigation from a message.
    /// </summary>
    [Collection("Engine")]
    public class BackgroundTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public BackgroundTests(OnlineGame game)
        {
            this.game = game;
        }

        [Fact]
        public void PingTakesTheServerClock()
        {
            DateTime before = GameMaster.instance.lastServerTime;
            game.RunUntilServed("/ping -> 200");
            OnlineGame.RunUntil(() => GameMaster.instance.lastServerTime != before && !GameMaster.instance.outstandingPingRequest);
            Assert.InRange((DateTime.UtcNow - GameMaster.instance.lastServerTime).TotalSeconds, 0, 10);
        }

        [Fact]
        public void DeviceEventWithDetailsIsRecordedOnce()
        {
            PlayerPrefs.DeleteKey("SentDeviceDetailMetric");
            new SendDeviceEvent().Send("CLIENT_START", new UserData { Device = new DeviceDetails { Model = SystemInfo.deviceModel } });
            game.RunUntilServed("Device event CLIENT_START from " + GameMaster.DeviceIdentifier());
            OnlineGame.RunUntil(() => PlayerPrefs.GetInt("SentDeviceDetailMetric", 0) == 1);
        }

        [Fact]
        public void PushTokenFromRegistrationIsStoredOnThePlayer()
        {
            OnlineGame.RunUntil(() => !string.IsNullOrEmpty(game.Player.GcmRegistrationID));
            Assert.Contains("/updatepushtoken/", game.ServerLog);
        }

        [Fact]
        public void AppRatingAnsweredIsToldToTheServer()
        {
            SocialManager.instance.AppRateLater();
            game.RunUntilServed("/hasratedgame/1.10.30 -> 200");
        }

        [Fact]
        public void CompletedAchievementRewardIsCountedIntoTheHeader()
        {
            TMPro.TextMeshProUGUI gold = HeaderStatAnimationUI.instance.goldLabel;
            OnlineGame.RunUntil(() => gold.text == game.Player.PlayerProgress.Gold.ToString("N0"));
            game.Pmc.ReportAchievements(new List<AchievementReportPayload>
            {
                new AchievementReportPayload { Succeeded = true, NewProgress = true, JustCompleted = true, AchievementId = AchievementId.LevelA, GoldReward = 25 }
            });
            OnlineGame.RunUntil(() => gold.text == (game.Player.PlayerProgress.Gold + 25).ToString("N0"));
        }

        [Fact]
        public void MessageNavigationOpensTheGoldShop()
        {
            GameMaster.instance.InAppMessageAction(new Dictionary<string, string> { { "NAV", "SHOP:GOLD" } }, "{\"NAV\":\"SHOP:GOLD\"}");
            Assert.True(game.Pmc.mainMenu.scrollToGold);
        }
    }
}
