extern alias player;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class MultiplayerTests
    {
        /// <summary>
        /// S4: a --host Player and a --join Player on a free loopback port: the joining client authenticates with its
        /// ticket, downloads the host's game and loads it, both play two turns and exit 0, and the host's server sees the
        /// joining player end each turn (it holds Turn_Main until that client is in Turn_Finished and has processed
        /// every order the host sent).
        /// </summary>
        [Fact]
        public void AHostAndAJoiningPlayerPlayTwoTurnsOverLoopback()
        {
            int port = MultiplayerTests.FreePort();
            List<string> hostLog = new List<string>();
            List<string> joinLog = new List<string>();
            Process host = MultiplayerTests.StartPlayer("--host --port " + port + " --turns 2", "host", hostLog);
            Process join = null;
            try
            {
                MultiplayerTests.WaitFor(() => MultiplayerTests.Contains(hostLog, "[Session] Opened (Private)."), host);
                join = MultiplayerTests.StartPlayer("--join --port " + port + " --turns 2", "join", joinLog);
                Assert.True(join.WaitForExit(240000) && host.WaitForExit(60000), "The Players did not end.");
                join.WaitForExit();
                host.WaitForExit();
                Assert.Equal(0, join.ExitCode);
                Assert.Equal(0, host.ExitCode);
            }
            finally
            {
                MultiplayerTests.Stop(host);
                MultiplayerTests.Stop(join);
            }

            Assert.Contains("Player: 2 turn(s) have ended; quitting.", hostLog);
            Assert.Contains("Player: 2 turn(s) have ended; quitting.", joinLog);
            Assert.Contains("[GameService] Loading the world.", joinLog);
            string ticket = joinLog.Single(line => line.StartsWith("[Net] Authentication ticket ")).Substring(28).TrimEnd('.');
            string authenticated = hostLog.Single(line => line.StartsWith("[Net] Authentication of ") && line.EndsWith(": k_EAuthSessionResponseOK (" + ticket + ")."));
            string joiner = authenticated.Substring(24, authenticated.IndexOf(':') - 24);
            Assert.Equal(2, hostLog.Count(line => line == "[Net] " + joiner + ": GameClientState_Turn_Finished."));
        }

        /// <summary>
        /// A joining client whose ticket was not made under its lobby's key (here the joining process's key is spoilt
        /// after it entered the host's lobby): the host's game server refuses it and the client ends in
        /// AuthenticationFailed.
        /// </summary>
        [Fact]
        public void AJoiningClientWithABadTicketEndsInAuthenticationFailed()
        {
            int port = MultiplayerTests.FreePort();
            ushort gamePort = Cyrotor.Unity.Runtime.Runtime.GamePort;
            List<string> hostLog = new List<string>();
            Process host = MultiplayerTests.StartPlayer("--host --port " + port + " --turns 1", "host-bad", hostLog);
            try
            {
                MultiplayerTests.WaitFor(() => MultiplayerTests.Contains(hostLog, "[Session] Opened (Private)."), host);
                EngineLoop.Reset();
                Cyrotor.Unity.Runtime.Runtime.Registry.SetValue("Runtime/GamePort", (ushort)port);
                new GameObject("Bootloader").AddComponent<global::Bootloader>();
                new GameObject("Lobby").AddComponent<player::Player.LobbyOptions>().Join = true;
                global::Session session = null;
                MultiplayerTests.WaitFor(() =>
                {
                    EngineLoop.Update();
                    ISessionService service = Services.GetService<ISessionService>();
                    session = (service == null) ? null : service.Session as global::Session;
                    return session != null && session.IsOpened;
                }, host);
                typeof(SteamClient).GetProperty("Key", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(SteamAPI.Client, new byte[32]);
                MultiplayerTests.WaitFor(() => { EngineLoop.Update(); return session.GameClient != null && session.GameClient.CurrentState is GameClientState_AuthenticationFailed; }, host);
                MultiplayerTests.WaitFor(() => MultiplayerTests.Contains(hostLog, "k_EAuthSessionResponseAuthTicketInvalid"), host);
            }
            finally
            {
                MultiplayerTests.Stop(host);
                EngineLoop.Reset();
                Cyrotor.Unity.Runtime.Runtime.Registry.SetValue("Runtime/GamePort", gamePort);
            }
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts the built Player (beside the tests) with its own, emptied temporary folder, so that its saves do not
        /// collide; its output lines go to the log.
        /// </summary>
        private static Process StartPlayer(string arguments, string name, List<string> log)
        {
            string player = typeof(player::Player.Program).Assembly.Location;
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", "\"" + player + "\" " + arguments);
            string temporary = Path.Combine(Path.GetTempPath(), "MultiplayerTests-" + name);
            if (Directory.Exists(temporary))
            {
                Directory.Delete(temporary, true);
            }

            Directory.CreateDirectory(temporary);
            startInfo.Environment["TMPDIR"] = temporary;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            Process process = new Process { StartInfo = startInfo };
            DataReceivedEventHandler received = (sender, e) =>
            {
                lock (log)
                {
                    if (e.Data != null)
                    {
                        log.Add(e.Data);
                    }
                }
            };
            process.OutputDataReceived += received;
            process.ErrorDataReceived += received;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static void Stop(Process process)
        {
            if (process != null)
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }

                process.Dispose();
            }
        }

        private static bool Contains(List<string> log, string text)
        {
            lock (log)
            {
                return log.Any(line => line.Contains(text));
            }
        }

        private static void WaitFor(Func<bool> done, Process host)
        {
            DateTime limit = DateTime.UtcNow.AddSeconds(120);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < limit && !host.HasExited, "Timed out, or the host Player ended.");
                System.Threading.Thread.Sleep(1);
            }
        }
    }
}
