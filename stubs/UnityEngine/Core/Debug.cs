// Stand-in for Unity's UnityEngine.Debug: the log goes to the console (Debug.Quiet silences it) and to
// Application.logMessageReceived, as in the player.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// When set, nothing is printed; Application.logMessageReceived still hears every line.
        public static bool Quiet = Environment.GetEnvironmentVariable("GUN_QUIET_LOG") == "1";

        public static bool isDebugBuild { get; set; }

        static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture);
            if (!Quiet) Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
            Application.RaiseLog(text, stackTrace, type);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context is dropped, here and in the overloads below; Unity keeps it with the entry
        /// for the editor.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
        /// <summary>
        /// DrawLine, DrawRay and Break do nothing here; Unity draws in the editor's Scene view and
        /// pauses the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
        public static void Break() { }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return Environment.StackTrace; }
    }
}
