/*
 * Village and minor-faction tests that start a real game with TurnLoopTests.StartNewGame, stopping
 * once the client reaches GameClientState_Turn_Main. Each action is posted as an order through the
 * active player controller, and EmpireCityTests.WaitFor blocks on the order's ticket until the
 * test can read its PostOrderResponse and the changed game state. The first test founds a city by
 * trying settler armies tile by tile, then bribes a village and assimilates its faction. It ends
 * the turn to get an autosave, resets the engine and reloads that save through SaveTests.Load. The
 * second test spawns an army next to a village and exercises the parley action before and after
 * its technology. Each test resets EngineLoop at its start and end, because the engine state
 * outlives a single test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Villages and minor factions in a game started as the Player starts it: bribe a village, then assimilate
    /// and de-assimilate its faction, the orders posted through the human empire's player controller; a save loads with
    /// the village bound to the city.
    /// </summary>
    [Collection("Engine")]
    public class VillageTests
    {
        [Fact]
        public void ABribePaysPacifiesAndBindsTheVillageToTheCity_ItsFactionIsAssimilatedThenDeassimilated()
        {
            EngineLoop.Reset();
            // A turn count of -1 adds no TurnLimit, so the game keeps running; the loop stops in
            // the human player's main turn state, where orders can be posted.
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
            DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();

            // A city founded, as a settler does, in a region with a minor empire's village.
            ArmyAction colonization = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization");
            // Takes the first region whose minor empire has at least one village; First throws if
            // the generated world has none.
            Region region = game.World.Regions.First(candidate => candidate.MinorEmpire != null && candidate.MinorEmpire.GetAgency<BarbarianCouncil>().Villages.Count > 0);
            Assert.NotEmpty(region.WorldPositions);
            IGameEntityRepositoryService repository = game.GetService<IGameEntityRepositoryService>();
            UnitDesign design;
            Databases.GetDatabase<UnitDesign>(false).TryGetValue("UnitDesignSettler", out design);
            Army army = null;
            // Each tile of the region gets a new army holding one settler. The first army whose
            // colonization CanExecute passes is kept; otherwise the army is removed and the next
            // tile is tried. If no tile passes, army stays null and the assertion below fails.
            foreach (WorldPosition position in region.WorldPositions)
            {
                army = empire.GetAgency<DepartmentOfDefense>().CreateArmy(repository.GenerateGUID(), position);
                Unit unit = DepartmentOfDefense.CreateUnitByDesign(repository.GenerateGUID(), design);
                repository.Register(unit);
                army.AddUnit(unit);
                // CanExecute fills this list by ref, so a fresh list is made for each attempt.
                List<StaticString> flags = new List<StaticString>();
                if (colonization.CanExecute(army, ref flags))
                {
                    break;
                }

                empire.GetAgency<DepartmentOfDefense>().RemoveArmy(army);
                army = null;
            }

            Assert.NotNull(army);
            Ticket ticket;
            colonization.Execute(army, playerController, out ticket, null);
            EmpireCityTests.WaitFor(ticket);
            // Single also asserts that the founding left the empire with exactly one city.
            City city = interior.Cities.Single();
            MinorEmpire minor = city.Region.MinorEmpire;
            Village village = minor.GetAgency<BarbarianCouncil>().Villages[0];

            // No money: the bribe is refused. With money it pays the price, pacifies the village and binds it to the city.
            float cost = DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.Resources.EmpireMoney, "Bribe", minor.GetPropertyValue(SimulationProperties.BribeCost), empire);
            Assert.True(cost > 0f);
            // The empire has no money at this point, so the first bribe has to be refused by the
            // order's preprocessing.
            Assert.Equal(0f, EmpireCityTests.Money(treasury, empire));
            playerController.PostOrder(new OrderBribeVillage(empire.Index, village.WorldPosition), out ticket);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.PreprocessHasFailed, ticket.PostOrderResponse);
            // Gives the price plus 10. For example, with a cost of 50, 60 is transferred and 50 is
            // paid, so exactly 10 remains for the check below.
            treasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, cost + 10f);
            playerController.PostOrder(new OrderBribeVillage(empire.Index, village.WorldPosition), out ticket);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            Assert.True(village.HasBeenPacified);
            Assert.Equal(10f, EmpireCityTests.Money(treasury, empire));
            // Binding to the city means the village's point of interest has the city's simulation
            // object as its simulation parent.
            Assert.Same(city.SimulationObject, village.PointOfInterest.SimulationObject.Parent);
            Assert.Same(empire, village.PointOfInterest.Empire);

            // The pacified village's faction is assimilated for its cost in empire points, then given up.
            float assimilationCost = DepartmentOfTheInterior.GetAssimilationCost(empire);
            Assert.True(assimilationCost > 0f);
            // Exactly the assimilation cost is given, so after the order the empire-point stock
            // should be back to 0.
            treasury.TryTransferResources(empire, SimulationProperties.EmpirePoint, assimilationCost);
            // The boolean selects the direction: true assimilates the faction, and the false order
            // below gives it up again.
            playerController.PostOrder(new OrderAssimilateFaction(empire.Index, minor.Faction.Name, true), out ticket);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            Assert.Contains(interior.AssimilatedFactions, faction => faction.Name == minor.Faction.Name);
            float points;
            Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, SimulationProperties.EmpirePoint, out points, false));
            Assert.Equal(0f, points);
            playerController.PostOrder(new OrderAssimilateFaction(empire.Index, minor.Faction.Name, false), out ticket);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            Assert.DoesNotContain(interior.AssimilatedFactions, faction => faction.Name == minor.Faction.Name);

            // Saved and loaded, the village is bound to the city again (it is on its point when the city loads).
            string save = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "VillageTests-" + Guid.NewGuid().ToString("N") + ".zip");
            // Ending the turn writes the autosave, which is copied out before the reset.
            ArmyUnitTests.EndTurn(game);
            System.IO.File.Copy(System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, "%AutoSaveFileName.zip"), save);
            // The reset discards the running game before loading. Only indices from the old game
            // are used afterwards, to find the same empires in the loaded one.
            EngineLoop.Reset();
            global::Game loaded = SaveTests.Load(save);
            System.IO.File.Delete(save);
            // Looks up the minor empire and the human empire by the indices they had before
            // saving, so both must keep their index across save and load.
            PointOfInterest loadedVillage = loaded.Empires[minor.Index].GetAgency<BarbarianCouncil>().Villages[0].PointOfInterest;
            Assert.Same(loaded.Empires[empire.Index].GetAgency<DepartmentOfTheInterior>().Cities.Single().SimulationObject, loadedVillage.SimulationObject.Parent);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The parley: hidden until its technology is researched; then an army beside a village talks to it through
        /// the army action (OrderInteractWith): the village is marked as met by the empire, the interaction is told,
        /// and a second talk is refused. The quest QuestParley, begun at the turn's start, completes its step on the talk.
        /// </summary>
        [Fact]
        public void AnArmyParleysWithAVillageOnceItsTechnologyIsResearched()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            List<Cyrotor.Unity.Event.Event> events = new List<Cyrotor.Unity.Event.Event>();
            // Keeps every raised event so the interaction can be checked after the parley.
            Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaise += (sender, e) => events.Add(e.RaisedEvent);
            Village village = game.World.Regions.Where(region => region.MinorEmpire != null).SelectMany(region => region.MinorEmpire.GetAgency<BarbarianCouncil>().Villages).First();
            // Passes once spawning a soldier army succeeds on some neighbour of the village;
            // ArmyUnitTests.Post reports whether the order went through.
            Assert.Contains(village.WorldPosition.GetNeighbours(game.World.WorldParameters), position => ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, position, "UnitDesignSoldier")));
            // The newly spawned army is taken to be the last one in the empire's list.
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Last();
            ArmyAction_Parley parley = (ArmyAction_Parley)Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionParley");
            List<StaticString> flags = new List<StaticString>();
            // Before the technology is researched, the parley cannot target the village.
            Assert.False(parley.CanExecute(army, ref flags, village));

            DepartmentOfScience.ConstructibleElement technology;
            Assert.True(DepartmentOfScience.TryGetTechnology("TechnologyDefinitionMapActionParley", out technology));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueResearch(empire.Index, technology)));
            // Research points are added, and then the turn is ended so the queued technology can
            // be studied before the targets are checked again.
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireResearch, 20f);
            ArmyUnitTests.EndTurn(game);
            List<IGameEntity> targets = new List<IGameEntity>();
            flags.Clear();
            parley.FillTargets(army, targets, ref flags);
            // After research, the village's point of interest is the only parley target for this
            // army.
            Assert.Same(village.PointOfInterest, targets.Single());
            // Exactly one quest is in progress, and its first step has not been completed yet.
            Quest quest = Assert.Single(empire.GetAgency<DepartmentOfInternalAffairs>().QuestJournal.Read(QuestState.InProgress));
            Assert.Equal(QuestState.InProgress, quest.StepStates[0]);
            Ticket ticket;
            parley.Execute(army, playerController, out ticket, null, targets[0]);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            // The empire's bit set in the interaction mask is what marks the village as met by
            // this empire.
            Assert.NotEqual(0, village.PointOfInterest.Interaction.Bits & empire.Bits);
            Assert.Contains(events, raised => raised is EventInteractWith && ((EventInteractWith)raised).Target == village.PointOfInterest);
            Assert.Contains(events, raised => raised is EventInteractionSucceeded && ((EventInteractionSucceeded)raised).InstigatorGUID == army.GUID);
            // The same talk again fails at preprocessing, because the village is already marked
            // for this empire.
            parley.Execute(army, playerController, out ticket, null, targets[0]);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.PreprocessHasFailed, ticket.PostOrderResponse);
            Assert.Equal(QuestState.Completed, quest.StepStates[0]);
            EngineLoop.Reset();
        }
    }
}
