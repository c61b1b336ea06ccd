/*
 * Checks what the client does in the background once logged in through the shared OnlineGame
 * fixture. Most tests trigger a client action, wait on the server log or a client flag with
 * RunUntil, and then check either the server's stored player or the client's state.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// What runs beside the menus once logged in: pings, device events, the push token, the app
    /// rating and navigation from a message.
    /// </summary>
    [Collection("Engine")]
    public class BackgroundTests : IClassFixture<OnlineGame>
    {
        /// <summary>
        /// One fixture instance serves every test here, so server log text and player data build up
        /// across them.
        /// </summary>
        readonly OnlineGame game;

        public BackgroundTests(OnlineGame game)
        {
            this.game = game;
        }

        [Fact]
        public void PingTakesTheServerClock()
        {
            // The previous server time is saved so the wait can tell that a new ping answer
            // arrived, not only that no ping is outstanding.
            DateTime before = GameMaster.instance.lastServerTime;
            game.RunUntilServed("/ping -> 200");
            OnlineGame.RunUntil(() => GameMaster.instance.lastServerTime != before && !GameMaster.instance.outstandingPingRequest);
            // A range of 0 to 10 seconds requires the stored server time to be recent and not
            // ahead of the local UTC clock.
            Assert.InRange((DateTime.UtcNow - GameMaster.instance.lastServerTime).TotalSeconds, 0, 10);
        }

        [Fact]
        public void DeviceEventWithDetailsIsRecordedOnce()
        {
            string recorded = "Device event CLIENT_START from " + GameMaster.DeviceIdentifier();
            // Only log lines written after this length are searched, so events from earlier tests
            // are not counted.
            int from = game.ServerLog.Length;
            // Deleting the key makes the client treat the device details as not yet sent.
            PlayerPrefs.DeleteKey("SentDeviceDetailMetric");
            new SendDeviceEvent().Send("CLIENT_START", new UserData { Device = new DeviceDetails { Model = SystemInfo.deviceModel } });
            // The event is sent once directly and once through RecordStartDeviceEvent. The
            // assertion below still demands a single matching server line, and the wait after it
            // needs the flag stored as 1.
            GameMaster.RecordStartDeviceEvent();
            game.RunUntilServed(recorded);
            OnlineGame.RunUntil(() => PlayerPrefs.GetInt("SentDeviceDetailMetric", 0) == 1);
            Assert.Single(game.ServerLog.Substring(from).Split('\n'), line => line.Contains(recorded));
        }

        /// <summary>
        /// Read from the server: an answer that carries the player from before the token was
        /// stored, such as the social association's, may reach the client after the token's own.
        /// </summary>
        [Fact]
        public void PushTokenFromRegistrationIsStoredOnThePlayer()
        {
            OnlineGame.RunUntil(() => game.ServerLog.Contains("/updatepushtoken/Android -> 200"));
            // The player is read back from the server with the client's own session token, rather
            // than taken from the client's copy.
            ProcessActionQueuePayload served = JsonConvert.DeserializeObject<ProcessActionQueuePayload>(game.Get("api/player/" + game.Pmc.sessionToken + "/processactionqueue"));
            Assert.False(string.IsNullOrEmpty(served.Player.GcmRegistrationID));
        }

        [Fact]
        public void AppRatingAnsweredIsToldToTheServer()
        {
            SocialManager.instance.AppRateLater();
            // AppRateLater counts as an answer here. The server is expected to log the version
            // 1.10.30 and store it as Stats.LastRatedVersion.
            game.RunUntilServed("/hasratedgame/1.10.30 -> 200");
            ProcessActionQueuePayload served = JsonConvert.DeserializeObject<ProcessActionQueuePayload>(game.Get("api/player/" + game.Pmc.sessionToken + "/processactionqueue"));
            Assert.Equal("1.10.30", served.Player.Stats.LastRatedVersion);
        }

        [Fact]
        public void MessageNavigationOpensTheGoldShop()
        {
            MainMenuUI menu = game.Pmc.mainMenu;
            // The scroller size and the gold container's y of -400 are set so that scrolling to
            // gold must land the scroller at y 400.
            menu.Shop.scrollerTransform.sizeDelta = new Vector2(100f, 1000f);
            menu.Shop.goldContainer.anchoredPosition = new Vector2(0f, -400f);
            GameMaster.instance.InAppMessageAction(new Dictionary<string, string> { { "NAV", "SHOP:GOLD" } }, "{\"NAV\":\"SHOP:GOLD\"}");
            // The frames run cover the page scroll and the gem scroll at EngineLoop.step seconds
            // each, plus five spare. For example, durations summing to 1 s with a step of 0.02 s
            // give 50 + 5 = 55 frames.
            EngineLoop.Run((int)((menu.pageScrollDuration + ShopUI.gemScrollDuration) / EngineLoop.step) + 5);
            Assert.Equal(MainMenuUI.ShopPage, menu.currentTierPage);
            Assert.Equal(400f, menu.Shop.scrollerTransform.anchoredPosition.y);
        }

        [Fact]
        public void RemindersAreScheduledWhenTheAppLosesFocusAndCancelledOnItsReturn()
        {
            // LogMark and LogSince limit the search to log text written after this point.
            int mark = game.LogMark;
            EngineLoop.SendApplicationFocus(false);
            // The scheduled notification's number is captured so the check can require that same
            // one to be cancelled.
            Match scheduled = Regex.Match(game.LogSince(mark), "Local notification (\\d+) in ");
            Assert.True(scheduled.Success);
            EngineLoop.SendApplicationFocus(true);
            Assert.Contains("Local notification " + scheduled.Groups[1].Value + " cancelled", game.LogSince(mark));
        }
    }
}
