using System.Collections.Generic;

namespace Cyrotor.Diagnostics
{
    /// <summary>
    /// The framework's log: writes to the engine console and raises MessageLogged for each message.
    /// A channel is a name such as "[Stdout]" turned into a flag by ToFlag; a message that starts with
    /// a channel's name is flagged with it.
    /// </summary>
    public static class Diagnostics
    {
        private static readonly List<string> channels = new List<string>();

        public static event MessageLoggedEventHandler MessageLogged;

        /// <summary>
        /// Gives the flag of the named channel; the same name always gives the same flag.
        /// </summary>
        public static int ToFlag(string channel)
        {
            int index = Diagnostics.channels.IndexOf(channel);
            if (index < 0)
            {
                index = Diagnostics.channels.Count;
                Diagnostics.channels.Add(channel);
            }

            return 1 << index;
        }

        public static void Log(string format, params object[] args)
        {
            string message = Diagnostics.Format(format, args);
            UnityEngine.Debug.Log(message);
            Diagnostics.OnMessageLogged(message);
        }

        public static void LogError(string format, params object[] args)
        {
            string message = Diagnostics.Format(format, args);
            UnityEngine.Debug.LogError(message);
            Diagnostics.OnMessageLogged(message);
        }

        /// <summary>
        /// Logs an error when the condition does not hold; the caller goes on either way.
        /// </summary>
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Diagnostics.LogError("Assertion failed.\n{0}", new System.Diagnostics.StackTrace(1, true));
            }
        }

        private static string Format(string format, object[] args)
        {
            return (args == null || args.Length == 0) ? format : string.Format(format, args);
        }

        private static void OnMessageLogged(string message)
        {
            if (Diagnostics.MessageLogged == null)
            {
                return;
            }

            int flags = 0;
            for (int index = 0; index < Diagnostics.channels.Count; index++)
            {
                if (message.StartsWith(Diagnostics.channels[index]))
                {
                    flags |= 1 << index;
                }
            }

            Diagnostics.MessageLogged(new LogMessage(flags, message));
        }
    }
}
