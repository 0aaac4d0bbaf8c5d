// Stand-in for the Unity engine (UnityEngine): Debug logging through a replaceable ILogHandler, Logger and LogType.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger
    {
        ILogHandler logHandler { get; set; }
    }

    sealed class DefaultLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string msg = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            Console.Out.WriteLine(logType == LogType.Log ? msg : "[" + logType + "] " + msg);
        }
        public void LogException(Exception exception, Object context) => Console.Out.WriteLine("[Exception] " + exception);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; }
        public ILogHandler logHandler { get; set; }
        static string Str(object m) => m == null ? "Null" : (m is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : m.ToString());

        public void Log(LogType logType, object message, Object context)
        {
            string msg = Str(message);
            logHandler?.LogFormat(logType, context, "{0}", msg);
            Application.RaiseLog(msg, "", logType);
        }
        public void LogException(Exception exception, Object context)
        {
            logHandler?.LogException(exception, context);
            Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
    }

    public static class Debug
    {
        static readonly Logger s_Logger = new Logger(EngineLoop.defaultLogHandler);
        public static ILogger unityLogger => s_Logger;

        public static void Log(object message) => s_Logger.Log(LogType.Log, message, null);
        public static void Log(object message, Object context) => s_Logger.Log(LogType.Log, message, context);
        public static void LogWarning(object message) => s_Logger.Log(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => s_Logger.Log(LogType.Warning, message, context);
        public static void LogError(object message) => s_Logger.Log(LogType.Error, message, null);
        public static void LogError(object message, Object context) => s_Logger.Log(LogType.Error, message, context);
        public static void LogException(Exception exception) => s_Logger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => s_Logger.LogException(exception, context);

        /// <summary>
        /// Draws nothing in this stub; Unity draws the ray as a line in the Scene view for the
        /// given duration.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}
