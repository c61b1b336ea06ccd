// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
namespace UnityEngine
{
    // Each frame is a fixed step (EngineLoop.step) of unscaled time; scaled time runs at timeScale.
    public static class Time
    {
        private static float s_TimeScale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get { return time; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        internal static float s_LevelLoadTime;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = EngineLoop.step;
            deltaTime = EngineLoop.step * s_TimeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
        }
    }
}
