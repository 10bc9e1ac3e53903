// Stand-in for Unity's Time, advanced by the frame loop.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// realtimeSinceStartup grows only by the step passed to Advance, unlike Unity, which reads
        /// the real clock.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - ms_levelLoadTime; } }
        public static int frameCount { get; private set; }
        public static float timeScale = 1f;

        private static float ms_levelLoadTime;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            time += deltaTime;
            realtimeSinceStartup += step;
        }

        internal static void LevelLoaded()
        {
            ms_levelLoadTime = time;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            ms_levelLoadTime = 0f;
            timeScale = 1f;
        }
    }
}
