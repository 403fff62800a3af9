// Stand-in for UnityEngine.Caching: the download cache, which is off here, so nothing is ever cached.
namespace UnityEngine
{
    public static class Caching
    {
        public static bool enabled
        {
            get { return false; }
        }

        public static bool ready
        {
            get { return true; }
        }

        public static bool Authorize(string name, string domain, long size, string signature)
        {
            return false;
        }

        public static bool Authorize(string name, string domain, long size, int expiration, string signature)
        {
            return false;
        }

        public static bool IsVersionCached(string url, int version)
        {
            return false;
        }
    }
}
