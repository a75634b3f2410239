// Stand-in of the Unity engine's Debug log: messages and warnings to standard output, errors and exceptions (with
// their stack trace) to standard error.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(LogType type, string text)
        {
            lock (gate)
            {
                switch (type)
                {
                    case LogType.Log: Console.Out.WriteLine(text); break;
                    case LogType.Warning: Console.Out.WriteLine("Warning: " + text); break;
                    case LogType.Exception: Console.Error.WriteLine("Exception: " + text); break;
                    default: Console.Error.WriteLine("Error: " + text); break;
                }
            }
        }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Text(message)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message)); }
        public static void LogError(object message) { Write(LogType.Error, Text(message)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString()); }
    }
}
