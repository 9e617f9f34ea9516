// Stand-in for the Unity engine: Debug logging (to the console and Application.logMessageReceived[Threaded]),
// thread-safe like Unity's: messages from other threads reach logMessageReceived on the main thread at the
// next frame; logMessageReceivedThreaded gets them at once on the calling thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum LogOption { None, NoStacktrace }

    public class UnityException : SystemException
    {
        public UnityException() : base("A Unity Runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }
    public class MissingReferenceException : SystemException { public MissingReferenceException() { } public MissingReferenceException(string message) : base(message) { } }
    public class MissingComponentException : SystemException { public MissingComponentException() { } public MissingComponentException(string message) : base(message) { } }
    public class UnassignedReferenceException : SystemException { public UnassignedReferenceException() { } public UnassignedReferenceException(string message) : base(message) { } }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }
    public interface ILogger : ILogHandler
    {
        void Log(LogType logType, object message);
        void Log(object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogException(Exception exception);
    }
    public class Logger : ILogger
    {
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; }
        public bool IsLogTypeAllowed(LogType logType) => logEnabled && (logType == LogType.Exception || filterLogType == LogType.Exception || logType <= filterLogType);
        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", Debug.Str(message)); }
        public void Log(object message) => Log(LogType.Log, message);
        public void Log(string tag, object message) { if (IsLogTypeAllowed(LogType.Log)) logHandler.LogFormat(LogType.Log, null, "{0}: {1}", tag, Debug.Str(message)); }
        public void LogWarning(string tag, object message) { if (IsLogTypeAllowed(LogType.Warning)) logHandler.LogFormat(LogType.Warning, null, "{0}: {1}", tag, Debug.Str(message)); }
        public void LogError(string tag, object message) { if (IsLogTypeAllowed(LogType.Error)) logHandler.LogFormat(LogType.Error, null, "{0}: {1}", tag, Debug.Str(message)); }
        public void LogFormat(LogType logType, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, format, args); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception) { if (logEnabled) logHandler.LogException(exception, null); }
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
    }

    public static class Debug
    {
        private sealed class DefaultHandler : ILogHandler
        {
            public void LogFormat(LogType logType, Object context, string format, params object[] args)
                => Write(logType, args == null || args.Length == 0 ? format : string.Format(CultureInfo.CurrentCulture, format, args), null);
            public void LogException(Exception exception, Object context)
                => Write(LogType.Exception, exception == null ? "Exception: null" : exception.GetType().Name + ": " + exception.Message, exception?.ToString());
        }

        private static readonly object s_Write = new object();
        private static readonly Queue<(string, string, LogType)> s_Queued = new Queue<(string, string, LogType)>();
        private static ILogger s_Logger = new Logger(new DefaultHandler());
        public static bool developerConsoleVisible { get; set; }

        internal static void ResetState() { lock (s_Write) s_Queued.Clear(); s_Logger = new Logger(new DefaultHandler()); }
        internal static string Str(object message) => message == null ? "Null" : (message is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : message.ToString());

        internal static void Write(LogType type, string message, string stack)
        {
            // Only errors, asserts and exceptions get a stack trace here, and Log and Warning
            // messages carry an empty one; Unity by default captures a script stack trace for
            // every log type.
            if (stack == null && (type == LogType.Error || type == LogType.Assert || type == LogType.Exception)) stack = new StackTrace(3, false).ToString();
            stack ??= "";
            Engine.AddLog(type, message, stack);
            if (Engine.EchoLog)
                lock (s_Write)
                {
                    string prefix = type switch { LogType.Warning => "Warning: ", LogType.Error => "Error: ", LogType.Assert => "Assert: ", LogType.Exception => "", _ => "" };
                    Console.Out.WriteLine(type == LogType.Exception && stack.Length > 0 ? stack : prefix + message);
                }
            if (t_Depth > 4) return; // a log handler that keeps logging
            t_Depth++;
            try
            {
                try { Application.RaiseLogThreaded(message, stack, type); } catch (Exception e) { WriteHandlerFault(e); }
                if (Thread.CurrentThread.ManagedThreadId == Engine.s_MainThreadId) { DispatchQueued(); Raise(message, stack, type); }
                else lock (s_Write) s_Queued.Enqueue((message, stack, type));
            }
            finally { t_Depth--; }
        }
        [ThreadStatic] private static int t_Depth;
        private static void Raise(string message, string stack, LogType type)
        {
            try { Application.RaiseLog(message, stack, type); } catch (Exception e) { WriteHandlerFault(e); }
        }
        private static void WriteHandlerFault(Exception e)
        {
            Engine.AddLog(LogType.Exception, "Exception in a log handler: " + e.GetType().Name + ": " + e.Message, e.ToString());
            if (Engine.EchoLog) lock (s_Write) Console.Out.WriteLine("Exception in a log handler: " + e);
        }
        internal static void DispatchQueued()
        {
            while (true)
            {
                (string, string, LogType) item;
                lock (s_Write) { if (s_Queued.Count == 0) return; item = s_Queued.Dequeue(); }
                Raise(item.Item1, item.Item2, item.Item3);
            }
        }

        public static void Log(object message) => s_Logger.Log(LogType.Log, message);
        /// <summary>
        /// The context argument is dropped here, as in the other overloads below that take one, so
        /// the log handler always gets a null context; Unity passes the context on to the handler.
        /// </summary>
        public static void Log(object message, Object context) => s_Logger.Log(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Log, null, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Log, context, format, args);
        /// <summary>
        /// logOptions is ignored here; in Unity, LogOption.NoStacktrace leaves the stack trace out
        /// of the logged message.
        /// </summary>
        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args) => s_Logger.LogFormat(logType, context, format, args);
        public static void LogWarning(object message) => s_Logger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => s_Logger.Log(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Warning, null, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Warning, context, format, args);
        public static void LogError(object message) => s_Logger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => s_Logger.Log(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Error, null, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => s_Logger.LogFormat(LogType.Error, context, format, args);
        public static void LogException(Exception exception) => s_Logger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => s_Logger.LogException(exception, context);
        public static void Assert(bool condition) { if (!condition) s_Logger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, Object context) { if (!condition) s_Logger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        /// <summary>
        /// These DrawLine overloads draw nothing here; Unity draws the line in the Scene view, and
        /// in the Game view when gizmos are on, for the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        /// <summary>
        /// Does nothing here; in the Unity editor, Debug.Break pauses play mode.
        /// </summary>
        public static void Break() { }
    }
}
