using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Siege.Tests
{
    /// <summary>
    /// A game that the start's scenes make up, for a test or a class of tests: frames run back to
    /// back and the player's data goes to a folder of its own. Disposing it destroys what outlives
    /// a scene load and resets what the engine and GameMaster keep in statics, so the next game
    /// starts afresh.
    /// </summary>
    public abstract class StartedGame : IDisposable
    {
        /// <summary>
        /// How long a wait on another thread (the server, a relay) may take.
        /// </summary>
        public static readonly TimeSpan Cap = TimeSpan.FromSeconds(30);

        protected readonly string DataPath = Directory.CreateTempSubdirectory("siege-tests").FullName;

        protected StartedGame()
        {
            EngineLoop.realTime = false;
            Application.persistentDataPath = DataPath;
            PlayerPrefs.DeleteAll();
        }

        /// <summary>
        /// A file of data/ (the rules), in the folder holding Siege.sln above the test's base
        /// directory or, when the build's output lies elsewhere (--artifacts-path), above this
        /// source file.
        /// </summary>
        public static string Data(string fileName, [CallerFilePath] string sourceFile = "")
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(sourceFile) })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "Siege.sln")))
                    {
                        return Path.Combine(dir.FullName, "data", fileName);
                    }
                }
            }
            throw new DirectoryNotFoundException("No Siege.sln above " + AppContext.BaseDirectory + " or " + sourceFile);
        }

        /// <summary>
        /// Runs frames until done: at most maxFrames of them or, without a count (waiting on
        /// another thread), one a millisecond for at most Cap.
        /// </summary>
        public static void RunUntil(Func<bool> done, int maxFrames = 0)
        {
            Stopwatch clock = Stopwatch.StartNew();
            for (int frame = 0; !done(); frame++)
            {
                if (maxFrames > 0 ? frame >= maxFrames : clock.Elapsed > Cap)
                {
                    throw new TimeoutException("Not done after " + frame + " frames");
                }
                EngineLoop.Step();
                if (maxFrames == 0)
                {
                    Thread.Sleep(1);
                }
            }
        }

        public virtual void Dispose()
        {
            GameObject probe = new GameObject("Probe");
            UnityEngine.Object.DontDestroyOnLoad(probe);
            foreach (GameObject root in probe.scene.GetRootGameObjects())
            {
                UnityEngine.Object.Destroy(root);
            }
            SceneManager.RegisterScene(0, "Empty", () => { });
            SceneManager.LoadScene(0);
            EngineLoop.Step();
            EngineLoop.Step();
            GameMaster.instance = null;
            GameMaster.loadInProgress = false;
            GameMaster.playingTrainer = false;
            GameMaster.hasAlreadyStartedUp = false;
            RequestQueue.Clear();
            TutorialUI.activeTutorial = Tutorial.None;
            SpecialOfferCarouselUI.shownOnceIds.Clear();
            Directory.Delete(DataPath, true);
        }

        /// <summary>
        /// The queue that the queued requests share in statics: a request cut off by a failed
        /// test leaves it taken for the next game.
        /// </summary>
        sealed class RequestQueue : QueuedWebAPIRequest
        {
            public static void Clear()
            {
                requestEnroute = false;
                queuedRequests.Clear();
            }
        }
    }
}
