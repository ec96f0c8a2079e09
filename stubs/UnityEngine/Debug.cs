// Stands in for the engine's UnityEngine.Debug: logs go to the console, messages to the standard output,
// warnings and errors to the standard error.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Writes log messages to the console.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }
}
