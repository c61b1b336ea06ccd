using System;
using System.IO;
using Dalvodor.Siege.Game;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dalvodor.Siege.Start
{
    /// <summary>
    /// The start: does the engine's part for a headless run. It points the game at a server (and,
    /// offline, hands it the local rules), registers a stand-in builder for each scene of the
    /// build, loads scene 0 and runs the frame loop until the game quits or the frame count runs
    /// out, which quits it too.
    /// </summary>
    public static class Program
    {
        const string Usage = "usage: player (--server URL | --offline [--server URL]) [--frames N] [--data-path DIR]";
        const string LocalServer = "http://127.0.0.1:5080/";

        public static int Main(string[] args)
        {
            string serverUrl = null;
            bool offline = false;
            int frames = int.MaxValue;
            string dataPath = Path.Combine(Path.GetTempPath(), "siege-player");

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                bool hasValue = i + 1 < args.Length;
                if (arg == "--server" && hasValue)
                {
                    serverUrl = args[++i];
                }
                else if (arg == "--offline")
                {
                    offline = true;
                }
                else if (arg == "--frames" && hasValue && int.TryParse(args[i + 1], out frames) && frames > 0)
                {
                    i++;
                }
                else if (arg == "--data-path" && hasValue)
                {
                    dataPath = Path.GetFullPath(args[++i]);
                }
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }
            if (!offline && serverUrl == null)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            if (serverUrl == null)
            {
                serverUrl = LocalServer;
            }
            Uri server;
            if (!Uri.TryCreate(serverUrl, UriKind.Absolute, out server))
            {
                Console.Error.WriteLine("Not a URL: " + serverUrl);
                return 2;
            }
            string root = server.AbsoluteUri.EndsWith("/") ? server.AbsoluteUri : server.AbsoluteUri + "/";
            WebAPIRequest.serverPaths = new ServerPaths
            {
                APIUrl = root + "api/",
                statusUrl = root + "status.json",
                newsUrl = root + "news.json"
            };

            Application.persistentDataPath = dataPath;
            EngineLoop.realTime = true;

            if (offline)
            {
                string rulesFolder = FindRulesFolder();
                if (rulesFolder == null)
                {
                    Console.Error.WriteLine("No data/ folder with the rules (meta.json, battle.json, challenges.json) above " + Directory.GetCurrentDirectory() + " or " + AppContext.BaseDirectory);
                    return 1;
                }
                LocalBattleScene.Register(
                    new TextAsset(File.ReadAllText(Path.Combine(rulesFolder, "meta.json"))),
                    new TextAsset(File.ReadAllText(Path.Combine(rulesFolder, "battle.json"))),
                    new TextAsset(File.ReadAllText(Path.Combine(rulesFolder, "challenges.json"))));
                LocalBattleRun.Watch();
            }
            else
            {
                BootScene.Register();
                MenuScene.Register();
            }
            BattleScenes.Register();
            KingdomScenes.Register();

            Debug.Log("Player data in " + Application.persistentDataPath + (offline ? ", offline" : "") + ", server " + WebAPIRequest.serverPaths.APIUrl);
            SceneManager.LoadScene(0);
            int ran = EngineLoop.Run(frames);
            Debug.Log("Frame loop ended after " + ran + " frames");
            // Out of frames, the game quits as Application.Quit makes it quit: the loop runs no
            // further frame, sends OnApplicationQuit and saves PlayerPrefs.
            Application.Quit();
            EngineLoop.Run(0);
            return Environment.ExitCode;
        }

        /// <summary>
        /// The data/ folder that holds the rules, from the working directory or the program's
        /// folder upward.
        /// </summary>
        static string FindRulesFolder()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "data");
                    if (File.Exists(Path.Combine(candidate, "meta.json")) && File.Exists(Path.Combine(candidate, "battle.json")) && File.Exists(Path.Combine(candidate, "challenges.json")))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }
    }
}
