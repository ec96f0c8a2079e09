/*
 * Walks one city through a chain of orders in a started game: a bought-out workshop is built and
 * destroyed, the city is given to another major empire, besieged, then razed. Each step depends on
 * the one before it: colonizing makes the single city, money is added before the buyout, the owner
 * changes before the siege, and the raze is moved to the head of the queue so it finishes at the
 * next turn's end. Every raised event is collected from the global event service so the siege
 * update can be checked.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Sieges and cities in a game started as the Player starts it, the orders posted through the human empire's
    /// player controller.
    /// </summary>
    [Collection("Engine")]
    public class CitySiegeTests
    {
        [Fact]
        public void AnImprovementIsDestroyedTheCityGivenAwayBesiegedLosesDefenceThenRazedAndDestroyed()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            global::Empire other = game.Empires.OfType<MajorEmpire>().First(major => major != empire);
            List<Cyrotor.Unity.Event.Event> events = new List<Cyrotor.Unity.Event.Event>();
            // The handler is added to a global service and collects every event raised for the
            // rest of the test.
            Services.GetService<IEventService>().EventRaise += (sender, e) => events.Add(e.RaisedEvent);
            // Colonizing uses the empire's single starting army, so the empire then owns exactly
            // one city.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderColonize(empire.Index, empire.GetAgency<DepartmentOfDefense>().Armies.Single().GUID, "ArmyActionColonization")));
            City city = empire.GetAgency<DepartmentOfTheInterior>().Cities.Single();

            // A workshop bought out, then destroyed.
            DepartmentOfIndustry.ConstructibleElement workshop;
            Assert.True(empire.GetAgency<DepartmentOfIndustry>().TryGetValue("CityImprovementWorkshop", out workshop));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueConstruction(empire.Index, city.GUID, workshop, string.Empty)));
            // The 10000 money lets the buyout pay for the workshop.
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, 10000f);
            // Peek gives the head of the queue, which is the workshop just queued.
            Construction construction = empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city).Peek();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderBuyoutConstruction(empire.Index, city.GUID, construction.GUID)));
            // The bought-out workshop is completed at the turn's end, so it exists only after
            // EndTurn.
            ArmyUnitTests.EndTurn(game);
            CityImprovement improvement = city.CityImprovements.Single();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderDestroyCityImprovement(empire.Index, improvement.GUID)));
            Assert.Empty(city.CityImprovements);

            // The city goes to the other empire; the human empire's soldiers on its district besiege it.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSwapCityOwner(empire.Index, city.GUID, other.Index)));
            Assert.Same(other, city.Empire);
            Assert.Empty(empire.GetAgency<DepartmentOfTheInterior>().Cities);
            Assert.Contains(city, other.GetAgency<DepartmentOfTheInterior>().Cities);
            WorldPosition district = city.Districts.First(match => match.Type == DistrictType.Exploitation).WorldPosition;
            // The soldier army is spawned on one of the city's exploitation districts, where it
            // can besiege the city.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, district, "UnitDesignSoldier")));
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            // The siege needs the city to belong to another empire, which is why the owner swap
            // comes first.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderToggleSiege(empire.Index, city.GUID, army.GUID, true)));
            Assert.Equal(empire.Index, city.BesiegingEmpireIndex);
            Assert.Contains(events, raised => raised is EventCitySiegeUpdate);
            float defence = city.GetPropertyValue(SimulationProperties.CityDefensePoint);
            float loss = army.GetPropertyValue(SimulationProperties.CityDefensePointLossPerTurn);
            Assert.True(defence > 0f && loss > 0f);
            ArmyUnitTests.EndTurn(game);
            // After one turn the defence loses the army's loss per turn, floored at zero. For
            // example, defence 10 with loss 3 gives 7, and defence 2 with loss 3 gives 0.
            Assert.Equal(System.Math.Max(0f, defence - loss), city.GetPropertyValue(SimulationProperties.CityDefensePoint));
            // A second request to start the siege while it is already running is refused.
            Assert.False(ArmyUnitTests.Post(playerController, new OrderToggleSiege(empire.Index, city.GUID, army.GUID, true)));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderToggleSiege(empire.Index, city.GUID, army.GUID, false)));
            // A value of -1 here means no empire is besieging the city.
            Assert.Equal(-1, city.BesiegingEmpireIndex);

            // Its owner queues the Raze construction first, as its AI does: done at the turn's end, it marks the city, which
            // is destroyed at the next turn's beginning.
            DepartmentOfIndustry.ConstructibleElement raze;
            Assert.True(other.GetAgency<DepartmentOfIndustry>().TryGetValue("CityConstructibleActionRaze", out raze));
            Assert.True(ArmyUnitTests.Post(other.PlayerControllers.AI, new OrderQueueConstruction(other.Index, city.GUID, raze, string.Empty)));
            Construction razing = other.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city).Get(raze);
            // Moving the raze order to index 0 lets it take the turn's production ahead of
            // anything else queued.
            Assert.True(ArmyUnitTests.Post(other.PlayerControllers.AI, new OrderMoveConstruction(other.Index, city.GUID, razing.GUID, 0)));
            ArmyUnitTests.EndTurn(game);
            Assert.DoesNotContain(city, other.GetAgency<DepartmentOfTheInterior>().Cities);
            // The region around the district no longer lists a city once the city is destroyed at
            // the start of the next turn.
            Assert.Null(game.GetService<IWorldPositionningService>().GetRegion(district).City);
            EngineLoop.Reset();
        }
    }
}
