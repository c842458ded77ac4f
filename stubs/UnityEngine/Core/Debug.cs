// Stand-in for UnityEngine.Debug: the log goes to Application.logMessageReceived and, while
// Debug.unityLogger.logEnabled, to the console.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public sealed class Logger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();
        /// <summary>
        /// Always true here; Unity gives false in a non-development player.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        static void Write(LogType type, object message, string stack = "")
        {
            string text = message == null ? "Null" : message.ToString();
            // The event is raised even while logging is disabled, and filterLogType is never read;
            // Unity's logger drops such messages before any handler or listener sees them.
            Application.RaiseLog(text, stack, type);
            if (!unityLogger.logEnabled) return;
            var prefix = type == LogType.Log ? "" : type + ": ";
            Console.WriteLine(prefix + text + (type == LogType.Exception && stack != "" ? "\n" + stack : ""));
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// These draw calls do nothing here; in Unity they draw lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void Break() { }
    }
}
