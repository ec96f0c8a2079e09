/*
 * Runs a real two-process multiplayer game: a separate dotnet Player started with --host, and this
 * test process as the joining client. The client drives its engine by calling EngineLoop.Update
 * inside polling loops. StartPlayer launches the host in its own temporary folder and gathers its
 * output lines into a locked log. Join waits for the host's lobby line, then boots and opens a
 * client session here, and WaitFor polls a condition under a timeout while the host is alive. Each
 * game test saves the registry's game port and, in finally, kills the host, resets the engine loop
 * and restores the port.
 */
extern alias player;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests of one xUnit collection never run in parallel, which these need because the engine
    /// loop, the services and the game port setting are process-wide.
    /// </summary>
    [Collection("Engine")]
    public class MultiplayerTests
    {
        /// <summary>
        /// A --host Player on a free loopback port, joined by this process as a --join Player would: the client
        /// authenticates with its ticket, downloads and loads the host's game (with the host's starting army), founds
        /// a city with its empire's settler through its player controller, and both play two turns; the host's
        /// autosave after the second turn holds the joiner's city.
        /// </summary>
        [Fact]
        public void AHostAndAJoiningPlayerPlayTwoTurnsOverLoopback()
        {
            int port = MultiplayerTests.FreePort();
            // Saved for the finally block, since Join overwrites it with the host's port.
            ushort gamePort = Cyrotor.Unity.Runtime.Runtime.GamePort;
            List<string> hostLog = new List<string>();
            Process host = MultiplayerTests.StartPlayer("--host --port " + port + " --turns 2", "host", hostLog);
            City city;
            try
            {
                MultiplayerTests.Join(port, hostLog, host);
                IEndTurnService endTurnService = null;
                // Nothing else runs the client's engine in this process, so each poll pumps one
                // update until the end-turn service exists and the client is in its main turn
                // state.
                MultiplayerTests.WaitFor(() =>
                {
                    EngineLoop.Update();
                    endTurnService = Services.GetService<IEndTurnService>();
                    return endTurnService != null && ((IEndTurnControl)endTurnService).LastGameClientState is GameClientState_Turn_Main;
                }, host);
                global::Game game = (global::Game)Services.GetService<IGameService>().Game;
                // Single requires the host's empire 0 to have exactly one army, standing on spawn
                // location 0.
                Army hostArmy = ((global::Empire)game.Empires[0]).GetAgency<DepartmentOfDefense>().Armies.Single();
                Assert.Equal(game.World.SpawnLocations[0], hostArmy.WorldPosition);
                PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
                Assert.Equal(1, playerController.Empire.Index);
                city = EmpireCityTests.FoundCity(game, playerController);
                // Twice WaitFor's 120 seconds, because this loop spans two full turns.
                DateTime limit = DateTime.UtcNow.AddSeconds(240);
                while (!host.HasExited)
                {
                    Assert.True(DateTime.UtcNow < limit, "The host Player did not end.");
                    EngineLoop.Update();
                    // The client asks to end its turn whenever it is in the main turn state; the
                    // loop ends when the host, started with --turns 2, quits.
                    if (((IEndTurnControl)endTurnService).LastGameClientState is GameClientState_Turn_Main)
                    {
                        endTurnService.TryToEndTurn();
                    }
                }

                // Once HasExited is true, WaitForExit without a timeout also waits until the
                // redirected output has been read, so the log is complete for the assertions after
                // cleanup.
                host.WaitForExit();
                Assert.Equal(0, host.ExitCode);
            }
            finally
            {
                // Runs on failure too, so a stuck host is killed and the next test starts from a
                // reset engine and the port it had before.
                MultiplayerTests.Stop(host);
                EngineLoop.Reset();
                Cyrotor.Unity.Runtime.Runtime.Registry.SetValue("Runtime/GamePort", gamePort);
            }

            Assert.Contains("Player: 2 turn(s) have ended; quitting.", hostLog);
            Assert.Contains(hostLog, line => line.StartsWith("[Net] Authentication of ") && line.Contains(": k_EAuthSessionResponseOK ("));
            // This process's temp path plus "MultiplayerTests-host" is the folder StartPlayer gave
            // the host as TMPDIR, so the host's autosave lies beneath it.
            string autosave = Path.Combine(Path.GetTempPath(), "MultiplayerTests-host", "UnityEnginePlayer", "Persistent", "Save Games", "%AutoSaveFileName.zip");
            using (ZipArchive archive = ZipFile.OpenRead(autosave))
            using (Stream stream = archive.GetEntry(GameSaveManager.GameEntryName).Open())
            {
                // Single requires exactly one element carrying the city's GUID, and that element
                // must be a City.
                XElement saved = XDocument.Load(stream).Descendants().Single(element => (string)element.Attribute("GUID") == city.GUID.ToString());
                Assert.Equal("City", saved.Name.LocalName);
            }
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
                global::Session session = MultiplayerTests.Join(port, hostLog, host);
                // Key is non-public and set by reflection after Join, so the lobby was entered
                // under the key the client had, and later tickets are made under the new one.
                typeof(SteamClient).GetProperty("Key", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(SteamAPI.Client, new byte[32]);
                MultiplayerTests.WaitFor(() => { EngineLoop.Update(); return session.GameClient != null && session.GameClient.CurrentState is GameClientState_AuthenticationFailed; }, host);
                // The host must log the refusal too. It is not expected to exit; the finally block
                // kills it.
                MultiplayerTests.WaitFor(() => MultiplayerTests.Contains(hostLog, "k_EAuthSessionResponseAuthTicketInvalid"), host);
            }
            finally
            {
                MultiplayerTests.Stop(host);
                EngineLoop.Reset();
                Cyrotor.Unity.Runtime.Runtime.Registry.SetValue("Runtime/GamePort", gamePort);
            }
        }

        /// <summary>
        /// Market orders cross the wire whole, as a client posts them to the server: a unit buyout keeps the city it
        /// names, a booster sellout the vault boosters it names.
        /// </summary>
        [Fact]
        public void MarketOrdersCrossTheWireWithTheirDestinationAndBoosters()
        {
            // Each order is wrapped as a client would post it and rebuilt by Message.FromBytes;
            // the tradable UID and destination GUID must survive.
            byte[] bytes = new GameClientPostOrderMessage(new OrderBuyoutTradableUnit(1, 7ul, 1f, new GameEntityGUID(21ul))).ToBytes();
            OrderBuyoutTradableUnit buyout = (OrderBuyoutTradableUnit)((GameClientPostOrderMessage)Cyrotor.Unity.Messaging.Message.FromBytes(bytes)).Order;
            Assert.Equal(7ul, buyout.TradableUID);
            Assert.Equal(new GameEntityGUID(21ul), buyout.Destination);

            GameEntityGUID[] boosters = new[] { new GameEntityGUID(22ul), new GameEntityGUID(23ul) };
            bytes = new GameClientPostOrderMessage(new OrderSelloutTradableBooster(1, "BoosterSacrificePopulation", boosters)).ToBytes();
            OrderSelloutTradableBooster sellout = (OrderSelloutTradableBooster)((GameClientPostOrderMessage)Cyrotor.Unity.Messaging.Message.FromBytes(bytes)).Order;
            Assert.Equal("BoosterSacrificePopulation", sellout.BoosterDefinitionName);
            Assert.Equal(boosters, sellout.GameEntityGUIDs);
        }

        /// <summary>
        /// Joins the host's lobby on the port from this process, as a --join Player does, once the host has opened it.
        /// </summary>
        private static global::Session Join(int port, List<string> hostLog, Process host)
        {
            // The host's log line gates the join, since its lobby must be open before the client
            // looks for it.
            MultiplayerTests.WaitFor(() => MultiplayerTests.Contains(hostLog, "[Session] Opened (Private)."), host);
            EngineLoop.Reset();
            // Points this process at the host's port before the bootloader starts.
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
            return session;
        }

        /// <summary>
        /// Port 0 lets the operating system choose a free loopback port; stopping the listener
        /// releases it for the host.
        /// </summary>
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
            // Deleting and recreating the folder clears saves from earlier runs, so the autosave
            // checked later is this run's.
            if (Directory.Exists(temporary))
            {
                Directory.Delete(temporary, true);
            }

            Directory.CreateDirectory(temporary);
            // .NET on Unix takes Path.GetTempPath from TMPDIR, so the host's temporary files and
            // saves go under this folder.
            startInfo.Environment["TMPDIR"] = temporary;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            Process process = new Process { StartInfo = startInfo };
            // One handler serves both streams, whose events can come on different threads at once,
            // hence the lock that Contains also takes. A null Data marks a stream's end and is not
            // logged.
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
            // The wait fails after 120 seconds or as soon as the host exits, so a crashed host
            // fails the test at once.
            DateTime limit = DateTime.UtcNow.AddSeconds(120);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < limit && !host.HasExited, "Timed out, or the host Player ended.");
                System.Threading.Thread.Sleep(1);
            }
        }
    }
}
