extern alias player;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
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

        /// <summary>
        /// A1: in a started game the AI plays the major empire whose lobby slot is AI: once the empire has a city, its
        /// turn scores the tiles around the city (the expansion layer, through the world position evaluation helper)
        /// and queues a district extension on the best one through its AI player controller; the empire of the human
        /// slot stays Silent.
        /// </summary>
        [Fact]
        public void A1_TheAIOfAMajorEmpireQueuesAnExtensionAndTheHumanSlotStaysSilent()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::MajorEmpire human = game.Empires.OfType<global::MajorEmpire>().First();
            global::MajorEmpire ai = game.Empires.OfType<global::MajorEmpire>().Last();
            Army settler = EmpireCityTests.SpawnSettler(game, ai, game.World.SpawnLocations[1]);
            Ticket ticket;
            Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization").Execute(settler, ai.PlayerControllers.AI, out ticket, null);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            City city = ai.GetAgency<DepartmentOfTheInterior>().Cities.Single();
            ArmyUnitTests.EndTurn(game);

            Construction extension = Assert.Single(ai.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city).PendingConstructions);
            Assert.Equal("DistrictImprovement1", extension.ConstructibleElement.Name.ToString());
            Assert.Contains(city.Districts, district => game.GetService<IWorldPositionningService>().GetDistance(district.WorldPosition, extension.WorldPosition) == 1);
            global::AIScheduler scheduler = ((global::GameServer)((global::Session)Services.GetService<ISessionService>().Session).GameServer).AIScheduler;
            global::AIPlayer.PlayerState playerState;
            Assert.True(scheduler.TryGetMajorEmpireAIState(human, out playerState));
            Assert.Equal(global::AIPlayer.PlayerState.Silent, playerState);
            Assert.True(scheduler.TryGetMajorEmpireAIState(ai, out playerState));
            Assert.Equal(global::AIPlayer.PlayerState.Active, playerState);
            EngineLoop.Reset();
        }
    }
}
