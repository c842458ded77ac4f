// Stand-in for UnityEngine.Time: frame and fixed-step clocks advanced by Engine.Step, scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Returns the raw frame delta; Unity smooths it over frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Sums frame deltas, so it stays fixed within a frame; Unity reads a real clock.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
        public static bool inFixedTimeStep { get; private set; }
        public static float timeScale
        {
            get { return s_TimeScale; }
            set { if (value < 0f) { Debug.LogError("Time.timeScale is out of range."); return; } s_TimeScale = value; }
        }
        static float s_LevelLoadTime, s_FrameTime, s_FrameDelta;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = System.Math.Min(dt, maximumDeltaTime) * s_TimeScale;
            time += deltaTime;
            s_FrameTime = time; s_FrameDelta = deltaTime;
        }
        internal static void BeginFixed() { inFixedTimeStep = true; fixedTime += fixedDeltaTime; time = fixedTime; deltaTime = fixedDeltaTime; }
        internal static void EndFixed() { inFixedTimeStep = false; time = s_FrameTime; deltaTime = s_FrameDelta; }
        internal static void LevelLoaded() { s_LevelLoadTime = time; }
        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = 0f; frameCount = 0;
            s_TimeScale = 1f; fixedDeltaTime = 0.02f; s_LevelLoadTime = 0f;
        }
    }
}
