// Stand-in for the Unity engine (UnityEngine): state only, nothing is drawn.
namespace UnityEngine
{
    // Each frame is a fixed step (EngineLoop.step) of unscaled time; scaled time runs at timeScale.
    public static class Time
    {
        private static float s_TimeScale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static int frameCount { get; private set; }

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
