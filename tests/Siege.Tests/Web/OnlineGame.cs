using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Start;
using Newtonsoft.Json;
using UnityEngine;

namespace Siege.Tests.Web
{
    /// <summary>
    /// The server stand-in as a child process on a free loopback port, and the client started
    /// against it by the start's own Main, for one frame; the constructor runs frames on until the
    /// player is logged in and the menu is built. The device's player has been through the
    /// tutorial before, unless the game is made for a new player. The server reads its rules from
    /// data/ or from the folder the game is made with. What the game logs is kept in Log.
    /// </summary>
    public sealed class OnlineGame : StartedGame
    {
        readonly Process server;
        readonly StringBuilder serverErrors = new StringBuilder();
        readonly StringBuilder serverLog = new StringBuilder();
        readonly TextWriter console;
        readonly LogWriter log;
        public readonly string Root;

        public OnlineGame() : this(false)
        {
        }

        internal OnlineGame(bool newPlayer, string dataDir = null)
        {
            // A port free when probed can be taken before the stand-in listens on it; the stand-in
            // is then started again on another. Its relay takes a free port of its own.
            for (int attempt = 1; ; attempt++)
            {
                int port = FreePort();
                Root = "http://127.0.0.1:" + port + "/";
                server = Process.Start(new ProcessStartInfo("dotnet")
                {
                    ArgumentList = { Path.Combine(AppContext.BaseDirectory, "GameServer.dll"), "--port", port.ToString(), "--data", dataDir ?? Path.GetDirectoryName(Data("meta.json")) },
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                });
                server.OutputDataReceived += (s, e) => { lock (serverLog) { serverLog.AppendLine(e.Data); } };
                server.ErrorDataReceived += (s, e) => { lock (serverErrors) { serverErrors.AppendLine(e.Data); } };
                server.BeginOutputReadLine();
                server.BeginErrorReadLine();
                try
                {
                    if (WaitForServer(attempt < 5))
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    server.Kill(true);
                    throw;
                }
            }

            console = Console.Out;
            log = new LogWriter(console);
            Console.SetOut(log);

            if (Program.Main(new[] { "--server", Root, "--frames", "1", "--data-path", DataPath }) != 0)
            {
                throw new InvalidOperationException("The start did not start against " + Root);
            }
            EngineLoop.realTime = false;
            if (!newPlayer)
            {
                // Before the client's login: this device's player, as an earlier run left it with
                // the tutorial done.
                LoginPayload earlier = LoginOtherDevice(SystemInfo.deviceUniqueIdentifier);
                Get("api/player/" + earlier.sessionToken + "/updatetutorial/" + (int)Tutorial.None + "/200");
            }
            // A new player's tutorial match takes the battle gate as soon as the menu is built.
            RunUntil(() => Pmc != null && Pmc.mainMenu != null && Pmc.gameplayUI != null && (newPlayer || GameMaster.instance.ReadyToJoinBattle
                && SocialManager.instance.sociallyAuthenticated && GameMaster.instance.OutstandingQueuedRequests == 0));
        }

        public PlayerModelCoordinator Pmc { get { return GameMaster.instance != null ? GameMaster.instance.pmc : null; } }
        public Player Player { get { return Pmc.player; } }
        public string Log { get { return log.Text; } }

        /// <summary>
        /// The server's own log: a line "METHOD /path -> status" for each request it answered.
        /// </summary>
        public string ServerLog { get { lock (serverLog) { return serverLog.ToString(); } } }

        /// <summary>
        /// Runs frames until the server has answered a request whose path contains path.
        /// </summary>
        public void RunUntilServed(string path)
        {
            int from = ServerLog.Length;
            RunUntil(() => ServerLog.IndexOf(path, from, StringComparison.Ordinal) >= 0);
        }

        public int LogMark { get { return log.Length; } }

        public string LogSince(int mark)
        {
            return log.Text.Substring(mark);
        }

        /// <summary>
        /// Another device's call to the server, made without the client: logs in as a new player
        /// on deviceId and returns the login reply.
        /// </summary>
        public LoginPayload LoginOtherDevice(string deviceId)
        {
            string passcode = (string)Newtonsoft.Json.Linq.JObject.Parse(Get("status.json"))["key"];
            return JsonConvert.DeserializeObject<LoginPayload>(Post("api/login/" + GameMaster.instance.GameVersion + "/Android/" + passcode,
                new Dictionary<string, string> { { "deviceID", deviceId }, { "platform", "Android" }, { "osVersion", "test" }, { "deviceModel", "test" } }));
        }

        /// <summary>
        /// Another device's player founds an open clan with the tutorial's gems; returns its
        /// session token.
        /// </summary>
        public string FoundClan(string deviceId, string clanName, string location, out Clan clan)
        {
            string token = LoginOtherDevice(deviceId).sessionToken;
            Get("api/player/" + token + "/awardtutorialgems");
            clan = JsonConvert.DeserializeObject<CreateClanPayload>(Post("api/clans/createclan/" + token, new Dictionary<string, string>
            {
                { "clanName", clanName }, { "locationType", "International" }, { "location", location }, { "clanDesc", "d" }, { "icon", "0" },
                { "background", "0" }, { "border", "0" }, { "minTier", "0" }, { "recruitment", "Open" }, { "useGems", "true" }
            })).Clan;
            return token;
        }

        /// <summary>
        /// The player of this device joins the clan through the client's request; returns once
        /// the client holds the clan and its chat poll, opened in the clan or moved into it within
        /// a round of the server's (250 ms), hears the others.
        /// </summary>
        public void JoinClan(Clan clan)
        {
            new JoinClanWebRequest().Send(clan.id, null);
            RunUntil(() => Pmc.playerClan != null && Pmc.playerClan.id == clan.id);
            Stopwatch clock = Stopwatch.StartNew();
            RunUntil(() => clock.ElapsedMilliseconds > 500);
        }

        /// <summary>
        /// Restarts the game as GameMaster.TryARestart does, once the queued requests on their way
        /// are answered (an answer after the restart would find no GameMaster), and runs frames
        /// until the player is logged in again with the menu up.
        /// </summary>
        public void Relogin()
        {
            RunUntil(() => GameMaster.instance.OutstandingQueuedRequests == 0);
            PlayerModelCoordinator before = Pmc;
            GameMaster.instance.TryARestart();
            RunUntil(() => Pmc != null && Pmc != before && Pmc.mainMenu != null && Pmc.gameplayUI != null && GameMaster.instance.ReadyToJoinBattle);
        }

        public string Get(string path)
        {
            using (HttpClient client = new HttpClient())
            {
                return client.GetStringAsync(Root + path).Result;
            }
        }

        public string Post(string path, Dictionary<string, string> fields)
        {
            using (HttpClient client = new HttpClient())
            {
                return client.PostAsync(Root + path, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
            }
        }

        public override void Dispose()
        {
            try
            {
                // An answer that came after the game is gone would find no GameMaster.
                RunUntil(() => GameMaster.instance == null || GameMaster.instance.OutstandingQueuedRequests == 0);
            }
            finally
            {
                base.Dispose();
                Console.SetOut(console);
                try
                {
                    server.Kill(true);
                    server.WaitForExit(5000);
                }
                catch (InvalidOperationException)
                {
                }
                server.Dispose();
            }
        }

        /// <summary>
        /// Waits for the server's first line, printed once it listens: a connection made while its
        /// listener starts can make that start throw. False when the server exited because its port
        /// was taken and another may be tried.
        /// </summary>
        bool WaitForServer(bool mayRetry)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (ServerLog.IndexOf("Game server stand-in on", StringComparison.Ordinal) < 0)
            {
                if (server.HasExited)
                {
                    server.WaitForExit();
                    string errors;
                    lock (serverErrors)
                    {
                        errors = serverErrors.ToString();
                        serverErrors.Clear();
                    }
                    if (mayRetry && errors.Contains("Address already in use"))
                    {
                        server.Dispose();
                        return false;
                    }
                    throw new InvalidOperationException("The server stand-in did not start: " + errors);
                }
                if (clock.Elapsed > Cap)
                {
                    throw new InvalidOperationException("The server stand-in did not start: " + serverErrors);
                }
                System.Threading.Thread.Sleep(100);
            }
            return true;
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Keeps what the game writes to the console and passes it on.
        /// </summary>
        sealed class LogWriter : TextWriter
        {
            readonly TextWriter inner;
            readonly StringBuilder text = new StringBuilder();

            public LogWriter(TextWriter inner)
            {
                this.inner = inner;
            }

            public override Encoding Encoding { get { return Encoding.UTF8; } }

            public string Text { get { lock (text) { return text.ToString(); } } }

            public int Length { get { lock (text) { return text.Length; } } }

            public override void Write(char value)
            {
                lock (text)
                {
                    text.Append(value);
                }
                inner.Write(value);
            }

            public override void Write(string value)
            {
                lock (text)
                {
                    text.Append(value);
                }
                inner.Write(value);
            }
        }
    }
}
