// Stand-in for UnityEngine.Debug: log lines on standard output, also raised as Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// This is fixed at true in this stub, unlike Unity, where it is false in player builds
        /// made without the development option.
        /// </summary>
        public static bool isDebugBuild
        {
            get { return true; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, "[Log] ", message, Environment.StackTrace);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, "[Warning] ", message, Environment.StackTrace);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, "[Error] ", message, Environment.StackTrace);
        }

        // Draws nothing: the line is recorded.
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
            Recorder.Add("Debug.DrawLine", start, end, color);
        }

        internal static void LogException(Exception e)
        {
            Write(LogType.Exception, "[Error] ", e.GetType().FullName + ": " + e.Message, e.StackTrace);
        }

        private static void Write(LogType type, string prefix, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(prefix + text.Replace("\n", " "));
            Application.RaiseLog(text, stackTrace, type);
        }
    }
}
