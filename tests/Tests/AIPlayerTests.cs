extern alias player;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class AIPlayerTests
    {
        /// <summary>
        /// A new game started as the Player does with --ai: the server's AI turn state loads the AI scheduler, which
        /// holds an AI player for each major empire, and each empire has an AI player controller to post through.
        /// </summary>
        [Fact]
        public void TheAITurnLoadsAnAIPlayerForEachMajorEmpire()
        {
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            new GameObject("Lobby").AddComponent<player::Player.LobbyOptions>().AllAI = true;
            global::GameServer gameServer = null;
            for (int frame = 0; frame < 20000 && (gameServer == null || gameServer.AIScheduler == null || !gameServer.AIScheduler.Initialized); frame++)
            {
                EngineLoop.Update();
                ISessionService sessionService = Services.GetService<ISessionService>();
                global::Session session = (sessionService == null) ? null : sessionService.Session as global::Session;
                gameServer = (session == null) ? null : session.GameServer as global::GameServer;
            }

            Assert.NotNull(gameServer);
            Assert.True(gameServer.AIScheduler.Initialized);
            int majorEmpires = 0;
            foreach (global::Empire empire in gameServer.Game.Empires)
            {
                Assert.NotNull(empire.PlayerControllers.AI);
                global::MajorEmpire majorEmpire = empire as global::MajorEmpire;
                global::AIPlayer.PlayerState playerState;
                if (majorEmpire != null)
                {
                    majorEmpires++;
                    Assert.True(gameServer.AIScheduler.TryGetMajorEmpireAIState(majorEmpire, out playerState));
                }
            }

            Assert.Equal(2, majorEmpires);
            EngineLoop.Reset();
        }
    }
}
