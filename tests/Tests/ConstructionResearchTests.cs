using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class ConstructionResearchTests
    {
        [Fact]
        public void Explore()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            City city = ConstructionResearchTests.Colonize(game, playerController, empire);
            Console.WriteLine("CITY " + (city == null ? "null" : city.GUID.ToString()));
            EngineLoop.Reset();
        }

        /// <summary>
        /// Spawns a settler army for the human empire on its spawn location and colonizes there, as the colonization
        /// action does; returns the new city.
        /// </summary>
        internal static City Colonize(global::Game game, PlayerController playerController, global::Empire empire)
        {
            WorldPosition position = game.World.SpawnLocations[empire.Index];
            Ticket ticket;
            ConstructionResearchTests.Post(playerController, new OrderSpawnArmy(empire.Index, position, "UnitDesignSettler"), out ticket);
            Console.WriteLine("SPAWN " + ticket.PostOrderResponse);
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.First();
            ConstructionResearchTests.Post(playerController, new OrderColonize(empire.Index, army.GUID, "ArmyActionColonization"), out ticket);
            Console.WriteLine("COLONIZE " + ticket.PostOrderResponse);
            return empire.GetAgency<DepartmentOfTheInterior>().Cities.FirstOrDefault();
        }

        internal static void Post(PlayerController playerController, Order order, out Ticket ticket)
        {
            playerController.PostOrder(order, out ticket);
            for (int frame = 0; frame < 200 && !ticket.Raised; frame++)
            {
                EngineLoop.Update();
            }
        }
    }
}
