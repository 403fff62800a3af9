// Stand-in for UnityEngine.Gizmos: debug shapes, recorded with the colour set for them.
namespace UnityEngine
{
    public static class Gizmos
    {
        private static Color s_color = Color.white;

        static Gizmos()
        {
            Player.Resetting += () => s_color = Color.white;
        }

        public static Color color
        {
            get { return s_color; }
            set
            {
                Recorder.Add("Gizmos.color", value);
                s_color = value;
            }
        }

        /// <summary>
        /// Unlike Unity, which draws these shapes in the Scene view, every Draw method here draws
        /// nothing and only records the call with its arguments.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
            Recorder.Add("Gizmos.DrawLine", from, to);
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
            Recorder.Add("Gizmos.DrawRay", from, direction);
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
            Recorder.Add("Gizmos.DrawCube", center, size);
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
            Recorder.Add("Gizmos.DrawWireCube", center, size);
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
            Recorder.Add("Gizmos.DrawSphere", center, radius);
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
            Recorder.Add("Gizmos.DrawWireSphere", center, radius);
        }
    }
}
