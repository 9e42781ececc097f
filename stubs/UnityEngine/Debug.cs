// Stand-in for UnityEngine.Debug (Unity is not here): logs print to standard output and raise
// Application's log event; drawing calls do nothing; isDebugBuild is a setting (StandIn.Engine.IsDebugBuild).
using System;
using StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild => Engine.IsDebugBuild;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Lifecycle.LogException(exception);
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        internal static void Write(LogType type, object message, string stackTrace = "")
        {
            string text = message?.ToString() ?? "Null";
            string line = type == LogType.Log ? text : $"{type}: {text}";
            if (type == LogType.Exception && stackTrace.Length > 0) line += Environment.NewLine + stackTrace;
            lock (typeof(Debug)) Console.Out.WriteLine(line);
            Application.RaiseLog(text, stackTrace, type);
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
}
