/*
 * Runs a single-player session from the bootloader to its launch by stepping the engine loop and
 * collecting each state name the session logs through the diagnostics event. It then checks the
 * exact order of those states and that both the game server and game client launchers hold an
 * instance. The handler is detached and the engine is reset in a finally block, so a failed
 * assertion leaves no listener or engine state behind for the next test in the Engine collection.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class SessionLaunchTests
    {
        /// <summary>
        /// The --new-game path: a single-player session with two AI slots walks its lobby states and launches the
        /// game server and client.
        /// </summary>
        [Fact]
        public void ANewGameSessionWalksItsStatesUpToTheLaunch()
        {
            EngineLoop.Reset();
            List<string> states = new List<string>();
            MessageLoggedEventHandler logged = message =>
            {
                if (message.Message.StartsWith("[Session] State: "))
                {
                    // The prefix "[Session] State: " is 17 characters long, and the trailing
                    // period is trimmed, so "[Session] State: SessionState_Opened." is recorded as
                    // "SessionState_Opened".
                    states.Add(message.Message.Substring(17).TrimEnd('.'));
                }
            };
            Diagnostics.MessageLogged += logged;
            try
            {
                new GameObject("Bootloader").AddComponent<global::Bootloader>();
                // Gives the bootloader five frames before the session service is looked up.
                EngineLoop.Run(5);
                ISessionService service = Services.GetService<ISessionService>();
                service.OpenSession(SessionMode.SinglePlayer);
                global::Session session = (global::Session)service.Session;
                EngineLoop.Run(2);
                // factions[0] and factions[1] are read below, so the data must hold at least two
                // standard, visible factions.
                Faction[] factions = Databases.GetDatabase<Faction>(false).Where(faction => faction.IsStandard && !faction.IsHidden).Take(2).ToArray();
                for (int index = 0; index < 2; index++)
                {
                    // Slot keys carry the index, so both empires get keys: Empire0/Faction0 and
                    // Empire1/Faction1.
                    session.SetLobbyData(string.Format("Empire{0}", index), "AI");
                    session.SetLobbyData(string.Format("Faction{0}", index), Faction.Encode(factions[index]));
                }

                session.LocalPlayerReady = true;
                // Waits at most 100 frames and stops as soon as the launched state is current.
                for (int frame = 0; frame < 100 && !(session.CurrentState is SessionState_OpenedAndLaunched); frame++)
                {
                    EngineLoop.Update();
                }

                // The list must match every logged state in order, so any extra or skipped state
                // fails the test.
                Assert.Equal(new[] { "SessionState_Opening", "SessionState_Synchronizing", "SessionState_Opened", "SessionState_OpenedAndReady", "SessionState_OpenedAndCounting", "SessionState_OpenedAndLaunching", "SessionState_OpenedAndLaunched" }, states.ToArray());
                Assert.NotNull(((IGameServerLauncher)session).GameServer);
                Assert.NotNull(((IGameClientLauncher)session).GameClient);
            }
            finally
            {
                Diagnostics.MessageLogged -= logged;
                EngineLoop.Reset();
            }
        }
    }
}
