// Stand-in for Unity's UnityEngine.Time: clocks advanced by EngineLoop.Tick, not by the wall clock.
namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static float fixedTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            // Unlike Unity, dt is not capped by maximumDeltaTime, smoothDeltaTime is not smoothed
            // over frames, and fixedTime copies time rather than stepping by fixedDeltaTime.
            unscaledDeltaTime = dt;
            deltaTime = dt * scale;
            smoothDeltaTime = deltaTime;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            time += deltaTime;
            fixedTime = time;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void LevelLoaded() { timeSinceLevelLoad = 0f; }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = smoothDeltaTime = realtimeSinceStartup = timeSinceLevelLoad = fixedTime = 0f;
            frameCount = 0;
            scale = 1f;
        }
    }
}
