using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using GooglePlayGames;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The device the client runs on: its game platform's sign-in and achievements, and what the
    /// player's runs leave in its data folder.
    /// </summary>
    [Collection("Engine")]
    public class PlatformTests : IClassFixture<OnlineGame>
    {
        readonly OnlineGame game;

        public PlatformTests(OnlineGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// The tutorial's chest, opened with the tutorial's gems, gives cards and gold enough for a
        /// first upgrade, which counts toward the upgrade achievements.
        /// </summary>
        [Fact]
        public void PlayGamesSignsInAtStartAndACardUpgradeIsReportedToIt()
        {
            OnlineGame.RunUntil(() => SocialManager.instance.sociallyAuthenticated);
            Assert.Same(PlayGamesPlatform.Instance, Social.Active);
            Assert.True(PlayGamesPlatform.Instance.localUser.authenticated);

            new AwardTutorialChestWebRequest().Send(2);
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.CurrentChests[0] != null);
            new AwardTutorialGemsWebRequest().Send();
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.Gems > 0);
            new OpenChestWebRequest().Send(0, true);
            OnlineGame.RunUntil(() => game.Player.PlayerProgress.CurrentChests[0] == null);
            Card card = game.Player.PlayerProgress.Cards.First(c => c.CanUpgrade(GameMaster.instance.MetaRuleset));
            int mark = game.LogMark;
            game.Pmc.mainMenu.infoPanel.InitializeCardUI(new PublicCard { CardId = card.CardId, Level = card.Level }, true);
            game.Pmc.mainMenu.infoPanel.UpgradeCard();
            OnlineGame.RunUntil(() => game.LogSince(mark).Contains("Reported achievement UpgradeA increment to GooglePlay: "));
            Assert.Contains("Reported achievement UpgradeA increment to GooglePlay: True", game.LogSince(mark));
        }

        /// <summary>
        /// Two runs of the start one after the other, each ended by its frame count, as a user
        /// starts it.
        /// </summary>
        [Fact]
        public void SecondRunOnTheSameDataPathLogsInAsTheSamePlayerWithWhatTheFirstSaved()
        {
            string dataPath = Directory.CreateTempSubdirectory("siege-platform").FullName;
            try
            {
                // The first run gets to the menu: its quit schedules the player's notifications
                // and saves their ids. The second only logs in.
                string firstPlayer = RunPlayer(dataPath, 300);
                string saved = File.ReadAllText(Path.Combine(dataPath, "PlayerPrefs.json"));
                Assert.Contains("\"android_notifications\"", saved);
                Assert.Equal(firstPlayer, RunPlayer(dataPath, 100));
            }
            finally
            {
                Directory.Delete(dataPath, true);
            }
        }

        /// <summary>
        /// Runs the start for a number of frames and returns the player it logged in as.
        /// </summary>
        string RunPlayer(string dataPath, int frames)
        {
            using (Process player = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "player.dll"), "--server", game.Root, "--frames", frames.ToString(), "--data-path", dataPath },
                RedirectStandardOutput = true,
                UseShellExecute = false
            }))
            {
                string log = player.StandardOutput.ReadToEnd();
                Assert.True(player.WaitForExit((int)OnlineGame.Cap.TotalMilliseconds));
                Assert.Equal(0, player.ExitCode);
                Match loggedIn = Regex.Match(log, "Logged in as (\\S+)");
                Assert.True(loggedIn.Success, log);
                return loggedIn.Groups[1].Value;
            }
        }
    }
}
