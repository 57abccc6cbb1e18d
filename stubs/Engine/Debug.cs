/*
 * Stands in for the Unity engine's Debug, StackTraceUtility and Application: log lines go to the
 * console.
 */
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine("[log] " + message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("[warning] " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("[error] " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("[exception] " + exception);
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            return Environment.StackTrace;
        }
    }

    public static class Application
    {
        public static bool isPlaying
        {
            // Fixed at true in this stub, while Unity's gives false in the editor outside play
            // mode.
            get { return true; }
        }
    }
}
