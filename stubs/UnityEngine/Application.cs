// Stand-in for UnityEngine.Application: paths, platform and the log event of the running player.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        XBOX360 = 10,
        PS3 = 9,
        Android = 11,
        LinuxPlayer = 13,
        PS4 = 25,
        XboxOne = 27
    }

    /// <summary>
    /// This enum has no Assert member, so Warning, Log and Exception sit one lower than their
    /// values in Unity.
    /// </summary>
    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public enum SystemLanguage
    {
        English,
        French,
        German,
        Italian,
        Polish,
        Russian,
        Spanish,
        Turkish
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        private static string s_dataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
        private static string s_persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");

        /// <summary>
        /// The setter, which Program uses, has no counterpart in Unity, where dataPath is
        /// read-only.
        /// </summary>
        public static string dataPath
        {
            get { return s_dataPath; }
            set { s_dataPath = value; }
        }

        public static string persistentDataPath
        {
            get { return s_persistentDataPath; }
            set { s_persistentDataPath = value; }
        }

        public static string streamingAssetsPath
        {
            get { return s_dataPath + "/StreamingAssets"; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isWebPlayer
        {
            get { return false; }
        }

        public static string absoluteURL
        {
            get { return string.Empty; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived != null)
            {
                logMessageReceived(condition, stackTrace, type);
            }
        }
    }
}
