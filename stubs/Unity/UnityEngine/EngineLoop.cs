// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Stand-in only: the start (and tests) run the engine's frames through this.
    public static class EngineLoop
    {
        // The fixed frame step in seconds (Time.unscaledDeltaTime).
        public const float step = 0.02f;

        // true: each frame waits out its step in wall-clock time (the start); false: frames run back to back (tests).
        public static bool realTime;

        // Raised once per frame after every Update and before LateUpdate (DOTween advances here).
        public static event Action Tick;

        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static readonly Stopwatch clock = new Stopwatch();
        private static long nextFrameTicks;

        // Thread-safe: runs a at the start of the next frame (HTTP callbacks).
        public static void Post(Action a)
        {
            if (a != null)
            {
                posted.Enqueue(a);
            }
        }

        // Runs one frame.
        public static void Step()
        {
            Time.Advance();
            Action a;
            int count = posted.Count;
            while (count-- > 0 && posted.TryDequeue(out a))
            {
                Engine.Call(a);
            }
            SceneManager.ProcessOperations();
            Engine.RunStarts();
            Engine.RunUpdates();
            Engine.RunCoroutines();
            Engine.RunStarts();
            Action tick = Tick;
            if (tick != null)
            {
                foreach (Action handler in tick.GetInvocationList())
                {
                    Engine.Call(handler);
                }
            }
            Engine.RunLateUpdates();
            Engine.RunEndOfFrame();
            Engine.RunDestroys();
            SendQuit();
        }

        private static void SendQuit()
        {
            if (Application.s_QuitRequested && !Application.s_QuitSent)
            {
                Application.s_QuitSent = true;
                Engine.SendToAll("OnApplicationQuit", null);
                PlayerPrefs.Save();
            }
        }

        // Runs frames until Application.Quit() or maxFrames; returns the count run. A quit an earlier run has sent is over: this run goes on until one of its own.
        public static int Run(int maxFrames = int.MaxValue)
        {
            if (Application.s_QuitSent)
            {
                Application.s_QuitRequested = false;
                Application.s_QuitSent = false;
            }
            int frames = 0;
            if (!clock.IsRunning)
            {
                clock.Start();
            }
            nextFrameTicks = clock.ElapsedTicks;
            long stepTicks = (long)(Stopwatch.Frequency * (double)step);
            while (!Application.s_QuitRequested && frames < maxFrames)
            {
                Step();
                frames++;
                if (realTime)
                {
                    nextFrameTicks += stepTicks;
                    long wait = nextFrameTicks - clock.ElapsedTicks;
                    if (wait > 0)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds((double)wait / Stopwatch.Frequency));
                    }
                    else if (-wait > stepTicks * 10)
                    {
                        nextFrameTicks = clock.ElapsedTicks;
                    }
                }
            }
            SendQuit();
            return frames;
        }

        // Stand-in only: sends OnApplicationFocus(focused) to every awake behaviour, as a device does.
        public static void SendApplicationFocus(bool focused)
        {
            Engine.SendToAll("OnApplicationFocus", focused);
        }
    }
}
