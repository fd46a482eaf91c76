// Stand-in for UnityEngine.Debug (Unity engine): log lines go to EngineLoop.Log; drawing calls do nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static string Str(object m) => m == null ? "Null" : m.ToString();

        public static void Log(object message) => StandIn.EngineLoop.Write(LogType.Log, Str(message));
        /// <summary>
        /// The context object is dropped in these overloads; Unity uses it to link the message to
        /// that object.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => StandIn.EngineLoop.Write(LogType.Warning, Str(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => StandIn.EngineLoop.Write(LogType.Error, Str(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) =>
            StandIn.EngineLoop.Write(LogType.Exception, exception == null ? "Null" : $"{exception.GetType().Name}: {exception.Message}\n{exception.StackTrace}");
        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
}
