// Stand-in for UnityEngine.Screen: the size of the player window, set by the host.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1280;

        public static int height { get; set; } = 720;
    }
}
