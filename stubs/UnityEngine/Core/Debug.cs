// Stand-in for UnityEngine.Debug: log lines to standard error, also raised as Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        static void write(LogType type, object message, string stack) {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : "[" + type + "] ";
            Console.Error.WriteLine(prefix + text);
            Application.raiseLog(text, stack ?? "", type);
        }

        public static void Log(object message) { write(LogType.Log, message, null); }
        public static void LogWarning(object message) { write(LogType.Warning, message, null); }
        public static void LogWarning(object message, Object context) { write(LogType.Warning, message, null); }
        public static void LogError(object message) { write(LogType.Error, message, null); }
        public static void LogError(object message, Object context) { write(LogType.Error, message, null); }
        public static void LogException(Exception exception) { write(LogType.Exception, exception, exception?.StackTrace); }
        public static void Assert(bool condition) { if (!condition) write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) write(LogType.Assert, message, null); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void Break() { }
    }
}
