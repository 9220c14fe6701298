// Stand-in for UnityEngine.Debug: logs to the console (stdout), warnings and errors with a prefix; feeds Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }

        public UnityException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>Thrown by Unity when a destroyed object is used; callers catch it.</summary>
    public class MissingReferenceException : SystemException
    {
        public MissingReferenceException()
        {
        }

        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    public static class Debug
    {
        private static readonly object sLock = new object();

        /// <summary>Writes one line and raises Application.logMessageReceived.</summary>
        internal static void Write(LogType type, string message, string stackTrace)
        {
            string prefix;
            switch (type)
            {
                case LogType.Warning: prefix = "[warning] "; break;
                case LogType.Error: prefix = "[error] "; break;
                case LogType.Assert: prefix = "[assert] "; break;
                case LogType.Exception: prefix = "[exception] "; break;
                default: prefix = string.Empty; break;
            }
            lock (sLock)
            {
                // Unity sends log text to its Console window and log file; this stub prints it to
                // standard output with the type prefix chosen above and flushes after each line.
                Console.Out.WriteLine(prefix + message);
                Console.Out.Flush();
            }
            Application.RaiseLog(message, stackTrace ?? string.Empty, type);
        }

        public static void Log(object message)
        {
            Write(LogType.Log, ToText(message), null);
        }

        public static void Log(object message, Object context)
        {
            // The context object is ignored here, while Unity links the Console entry to that
            // object.
            Write(LogType.Log, ToText(message), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, ToText(message), null);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, ToText(message), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, ToText(message), Environment.StackTrace);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, ToText(message), Environment.StackTrace);
        }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
            // An exception that was never thrown has no stack trace, so only the one-line summary
            // is printed.
            if (exception.StackTrace == null)
            {
                return;
            }
            // the game's frames only: the trace stops where the stand-in's loop called in
            System.Text.StringBuilder trace = new System.Text.StringBuilder();
            foreach (string line in exception.StackTrace.Split('\n'))
            {
                if (line.Contains(" System.Reflection.") || line.Contains(" UnityEngine.Internal."))
                {
                    break;
                }
                trace.Append(line.TrimEnd('\r')).Append('\n');
            }
            lock (sLock)
            {
                Console.Out.Write(trace.ToString());
            }
        }

        private static string ToText(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}
