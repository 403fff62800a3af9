// Stand-in for UnityEngine.Social: the local social platform, kept in memory and cleared on Player.Reset.
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static LocalPlatform s_active = new LocalPlatform();
        private static LocalUser s_localUser = new LocalUser();

        static Social()
        {
            Player.Resetting += Clear;
        }

        public static LocalPlatform Active
        {
            get { return s_active; }
        }

        public static LocalUser localUser
        {
            get { return s_localUser; }
        }

        private static void Clear()
        {
            s_active = new LocalPlatform();
            s_localUser = new LocalUser();
        }
    }
}
