// Stand-in for the Unity engine (UnityEngine): Debug logging through a replaceable ILogHandler, Logger and LogType.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum LogOption { None = 0, NoStacktrace = 1 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(LogType logType, string tag, object message);
        void Log(LogType logType, string tag, object message, Object context);
        void Log(object message);
        void Log(string tag, object message);
        void Log(string tag, object message, Object context);
        void LogWarning(string tag, object message);
        void LogWarning(string tag, object message, Object context);
        void LogError(string tag, object message);
        void LogError(string tag, object message, Object context);
        void LogFormat(LogType logType, string format, params object[] args);
        void LogException(Exception exception);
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
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }
        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled) return false;
            if (logType == LogType.Exception || filterLogType == LogType.Exception) return true;
            return logType <= filterLogType;
        }
        static string Str(object m) => m == null ? "Null" : (m is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : m.ToString());

        public void Log(LogType logType, object message) => Emit(logType, null, Str(message));
        public void Log(LogType logType, object message, Object context) => Emit(logType, context, Str(message));
        public void Log(LogType logType, string tag, object message) => Emit(logType, null, tag + ": " + Str(message));
        public void Log(LogType logType, string tag, object message, Object context) => Emit(logType, context, tag + ": " + Str(message));
        public void Log(object message) => Emit(LogType.Log, null, Str(message));
        public void Log(string tag, object message) => Emit(LogType.Log, null, tag + ": " + Str(message));
        public void Log(string tag, object message, Object context) => Emit(LogType.Log, context, tag + ": " + Str(message));
        public void LogWarning(string tag, object message) => Emit(LogType.Warning, null, tag + ": " + Str(message));
        public void LogWarning(string tag, object message, Object context) => Emit(LogType.Warning, context, tag + ": " + Str(message));
        public void LogError(string tag, object message) => Emit(LogType.Error, null, tag + ": " + Str(message));
        public void LogError(string tag, object message, Object context) => Emit(LogType.Error, context, tag + ": " + Str(message));
        public void LogFormat(LogType logType, string format, params object[] args) => LogFormat(logType, null, format, args);
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (!IsLogTypeAllowed(logType)) return;
            logHandler?.LogFormat(logType, context, format, args);
            Raise(args == null || args.Length == 0 ? format : string.Format(format, args), "", logType);
        }
        public void LogException(Exception exception) => LogException(exception, null);
        public void LogException(Exception exception, Object context)
        {
            if (!logEnabled) return;
            logHandler?.LogException(exception, context);
            Raise(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
        void Emit(LogType t, Object context, string msg)
        {
            if (!IsLogTypeAllowed(t)) return;
            logHandler?.LogFormat(t, context, "{0}", msg);
            Raise(msg, "", t);
        }
        void Raise(string condition, string stack, LogType t) { if (ReferenceEquals(this, Debug.unityLogger)) Application.RaiseLog(condition, stack, t); }
    }

    public static class Debug
    {
        static readonly Logger s_Logger = new Logger(EngineLoop.defaultLogHandler);
        public static ILogger unityLogger => s_Logger;
        public static bool isDebugBuild => true;
        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message) => s_Logger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => s_Logger.Log(LogType.Log, message, context);
        public static void LogWarning(object message) => s_Logger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => s_Logger.Log(LogType.Warning, message, context);
        public static void LogError(object message) => s_Logger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => s_Logger.Log(LogType.Error, message, context);
        public static void LogAssertion(object message) => s_Logger.Log(LogType.Assert, message);
        public static void LogAssertion(object message, Object context) => s_Logger.Log(LogType.Assert, message, context);
        public static void LogException(Exception exception) => s_Logger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => s_Logger.LogException(exception, context);
        public static void LogFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Log, null, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Log, context, format, args);
        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args) => s_Logger.LogFormat(logType, context, format, args);
        public static void LogWarningFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Warning, null, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Warning, context, format, args);
        public static void LogErrorFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Error, null, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Error, context, format, args);
        public static void LogAssertionFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Assert, null, format, args);

        public static void Assert(bool condition) { if (!condition) s_Logger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) s_Logger.Log(LogType.Assert, message, context); }
        public static void Assert(bool condition, string message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, Object context) { if (!condition) s_Logger.Log(LogType.Assert, (object)"Assertion failed", context); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) s_Logger.LogFormat(LogType.Assert, null, format, args); }

        public static void Break() { }
        public static void ClearDeveloperConsole() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}
