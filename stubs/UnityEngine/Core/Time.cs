// Stand-in for UnityEngine.Time: advanced by Engine.Frame(); realtimeSinceStartup is the real clock.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float realtimeSinceStartup { get { return (float)Engine.clock.Elapsed.TotalSeconds; } }

        internal static void advance(float dt) {
            frameCount++;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void reset() {
            time = deltaTime = unscaledTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
