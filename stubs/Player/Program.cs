// Stand-in for the engine's player: it loads the first scene the way the engine would (one GameObject
// carrying the game's Bootloader component) and runs frames until Application.Quit, the frame limit, or
// an unhandled exception.
using System;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The program's start: dotnet run --project stubs/Player -- [--frames N]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = int.MaxValue;
            for (int index = 0; index < args.Length; index++)
            {
                if (args[index] == "--frames" && index + 1 < args.Length)
                {
                    frames = int.Parse(args[++index]);
                }
            }

            try
            {
                new GameObject("Bootloader").AddComponent<global::Bootloader>();
                int run = EngineLoop.Run(frames);
                Console.WriteLine("Player: {0} frames run{1}.", run, EngineLoop.IsQuitting ? ", quit" : string.Empty);
                return 0;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                return 1;
            }
        }
    }
}
