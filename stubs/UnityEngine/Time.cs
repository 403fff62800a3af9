// Stand-in for UnityEngine.Time: game time advanced by the host's frame step, and the real clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();

        public static float deltaTime { get; private set; }

        public static float time { get; private set; }

        public static float realtimeSinceStartup
        {
            get { return (float)s_clock.Elapsed.TotalSeconds; }
        }

        internal static void Advance(float step)
        {
            deltaTime = step;
            time += step;
        }

        internal static void Clear()
        {
            deltaTime = 0;
            time = 0;
        }
    }
}
