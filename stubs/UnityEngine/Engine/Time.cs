// Stand-in for UnityEngine.Time: the clock of the stand-in's frame loop (a fixed step per frame).
namespace UnityEngine
{
    public static class Time
    {
        private static float sTimeScale = 1f;

        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float unscaledTime { get; internal set; }

        public static float unscaledDeltaTime { get; internal set; }

        public static float timeSinceLevelLoad
        {
            get { return time - levelLoadTime; }
        }

        internal static float levelLoadTime { get; set; }

        public static int frameCount { get; internal set; }

        /// <summary>Seconds since start: the loop's unscaled clock, or the wall clock when the player paces in real time.</summary>
        public static float realtimeSinceStartup
        {
            get { return Internal.Player.RealtimeSinceStartup(); }
        }

        public static float timeScale
        {
            get { return sTimeScale; }
            set { sTimeScale = value < 0f ? 0f : value; }
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            levelLoadTime = 0f;
            sTimeScale = 1f;
        }
    }
}
