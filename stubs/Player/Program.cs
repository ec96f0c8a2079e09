// Stand-in for the engine's player: it loads the first scene the way the engine would (one GameObject
// carrying the game's Bootloader component) and runs frames until Application.Quit, the frame limit, or
// an unhandled exception.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The program's start: dotnet run --project stubs/Player -- [--frames N] [--new-game [--ai]] [--load FILE] [--host]
    /// [--join] [--port N] [--turns N] [--gui]. --gui prints the shown panels as they change and at exit. --load FILE starts the single-player game from a save. --host opens a network session (with --new-game implied) that a --join Player of this machine
    /// joins on the loopback port: --port, else the runtime setting Runtime/GamePort. --turns N quits once N turns have ended.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = int.MaxValue;
            int turns = -1;
            string load = null;
            List<string> options = new List<string>();
            for (int index = 0; index < args.Length; index++)
            {
                if (args[index] == "--frames" && index + 1 < args.Length)
                {
                    frames = int.Parse(args[++index]);
                }
                else if (args[index] == "--turns" && index + 1 < args.Length)
                {
                    turns = int.Parse(args[++index]);
                }
                else if (args[index] == "--load" && index + 1 < args.Length)
                {
                    load = System.IO.Path.GetFullPath(args[++index]);
                }
                else if (args[index] == "--port" && index + 1 < args.Length)
                {
                    Cyrotor.Unity.Runtime.Runtime.Registry.SetValue("Runtime/GamePort", ushort.Parse(args[++index]));
                }
                else
                {
                    options.Add(args[index]);
                }
            }

            try
            {
                new GameObject("Bootloader").AddComponent<global::Bootloader>();
                if (options.Contains("--new-game") || options.Contains("--host") || options.Contains("--join") || load != null)
                {
                    LobbyOptions lobby = new GameObject("Lobby").AddComponent<LobbyOptions>();
                    lobby.GameSaveFileName = load;
                    lobby.AllAI = options.Contains("--ai");
                    lobby.Host = options.Contains("--host");
                    lobby.Join = options.Contains("--join");
                }

                if (turns >= 0)
                {
                    new GameObject("TurnLimit").AddComponent<TurnLimit>().Turns = turns;
                }

                GuiPrinter printer = options.Contains("--gui") ? new GameObject("GuiPrinter").AddComponent<GuiPrinter>() : null;
                int framesRun = EngineLoop.Run(frames);
                if (printer != null)
                {
                    printer.Print();
                }

                Console.WriteLine("Player: {0} frames run{1}.", framesRun, EngineLoop.IsQuitting ? ", quit" : string.Empty);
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
