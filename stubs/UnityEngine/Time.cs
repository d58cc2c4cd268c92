// Stand-in for the Unity engine: Time, the game clock that EngineLoop.Frame advances by fixedDeltaTime.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;
        internal static Stopwatch clock = Stopwatch.StartNew();

        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
    }
}
