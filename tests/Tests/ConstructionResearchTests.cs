using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Constructions, research and the treasury in a game started as the Player starts it, on a city that a settler army spawned for the
    /// human empire founds, with orders posted through the empire's player controller.
    /// </summary>
    [Collection("Engine")]
    public class ConstructionResearchTests
    {
        /// <summary>
        /// Constructions are queued, moved and cancelled; the city's industry advances the head of the queue; a
        /// bought-out improvement is applied (its descriptor adds to the city's industry) and a bought-out unit joins
        /// the city's garrison and a bought-out district extension extends the city at the turn's end.
        /// Each completed construction raises EventConstructionEnded once, listed as its owner's notification, whose
        /// panel names the constructibles; a cancelled one raises none. The soldier gains two levels at once when its
        /// experience passes two thresholds: EventUnitLevelUp is raised once.
        /// </summary>
        [Fact]
        public void TheCityBuildsItsQueue()
        {
            EngineLoop.Reset();
            global::Game game;
            PlayerController playerController;
            global::Empire empire;
            City city = ConstructionResearchTests.StartWithCity(out game, out playerController, out empire);
            DepartmentOfIndustry industry = empire.GetAgency<DepartmentOfIndustry>();
            ConstructionQueue queue = industry.GetConstructionQueue(city);
            List<Event> events = new List<Event>();
            Services.GetService<IEventService>().EventRaise += (sender, e) => events.Add(e.RaisedEvent);
            Ticket ticket;
            WorldPosition exploitation = city.Districts.First(district => district.Type == DistrictType.Exploitation).WorldPosition;
            foreach (string name in new[] { "CityImprovementWorkshop", "DistrictImprovement1", "UnitDesignSoldier", "UnitDesignSettler", "UnitDesignSoldier" })
            {
                DepartmentOfIndustry.ConstructibleElement element;
                Assert.True(industry.TryGetValue(name, out element));
                ConstructionResearchTests.Post(playerController, new OrderQueueConstruction(empire.Index, city.GUID, element, exploitation, string.Empty), out ticket);
                Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            }

            Construction settler = queue.PeekAt(3);
            ConstructionResearchTests.Post(playerController, new OrderMoveConstruction(empire.Index, city.GUID, settler.GUID, 0), out ticket);
            ConstructionResearchTests.Post(playerController, new OrderCancelConstruction(empire.Index, city.GUID, queue.PeekAt(4).GUID), out ticket);
            Assert.Equal(new[] { "UnitDesignSettler", "CityImprovementWorkshop", "DistrictImprovement1", "UnitDesignSoldier" }, queue.PendingConstructions.Select(construction => construction.ConstructibleElement.Name.ToString()).ToArray());
            Assert.Empty(events.OfType<EventConstructionEnded>());

            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, 10000f);
            foreach (Construction construction in queue.PendingConstructions.Skip(1).ToArray())
            {
                ConstructionResearchTests.Post(playerController, new OrderBuyoutConstruction(empire.Index, city.GUID, construction.GUID), out ticket);
                Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            }

            int districts = city.Districts.Count;
            ConstructionResearchTests.EndTurn(game);

            Assert.Equal(new[] { settler }, queue.PendingConstructions.ToArray());
            Assert.True(settler.CurrentConstructionStock[0].Stock > 0f);
            Assert.Contains(city.CityImprovements, improvement => improvement.CityImprovementDefinition.Name == "CityImprovementWorkshop" && improvement.SimulationObject.Tags.Contains("CityImprovementWorkshop"));
            float workshopIndustry = 0f;
            Cyrotor.Unity.Simulation.SimulationPropertyRefreshContext.GetContext().Process(city.SimulationObject.Properties.Find(SimulationProperties.CityIndustry), city.SimulationObject, false, (provider, change) => workshopIndustry += provider.DescriptorHolder.Descriptor.Name == "CityImprovementWorkshop" ? change : 0f);
            Assert.Equal(2f, workshopIndustry);
            Assert.Contains(city.StandardUnits, unit => unit.UnitDesign.Name == "UnitDesignSoldier");
            Assert.True(city.Districts.Count > districts);
            Assert.Equal(3, events.OfType<EventConstructionEnded>().Count(ended => ended.Empire == empire && ended.Context == city.GUID));
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            EngineLoop.Run(5);
            NotificationItem item = guiService.GetGuiPanel<NotificationListPanel>().NotificationTable.GetComponentsInChildren<NotificationItem>().Single(listed => listed.GuiNotification is GuiNotificationConstructionEnded);
            item.Toggle.OnSwitchMethod = "OnToggleEventCB";
            item.Toggle.Click();
            EngineLoop.Run(2);
            NotificationPanelConstructionEnded panel = guiService.GetGuiPanel<NotificationPanelConstructionEnded>();
            Assert.True(panel.IsVisible);
            Assert.Equal(new[] { "Workshop", "District", "Soldier" }, panel.ConstructionEndedTable.GetComponentsInChildren<ConstructionCompleteLine>().Select(line => string.Concat(line.CompletedTitle.TextLines)).ToArray());

            Unit unit = city.StandardUnits.Single();
            unit.SetPropertyBaseValue(SimulationProperties.UnitExperience, 20f);
            ConstructionResearchTests.EndTurn(game);
            Assert.Equal(2, unit.Level);
            Assert.Single(events.OfType<EventUnitLevelUp>(), raised => raised.UnitGuid == unit.GUID);
            EngineLoop.Reset();
        }

        /// <summary>
        /// A hero's army founds a city and the hero keeps his experience (the action sets no reward); assigned to the
        /// city, he gains its experience at the turn's end and rises a level: EventHeroLevelUp is raised once, listed as
        /// a notification, and no EventUnitLevelUp for him (a soldier's rise raises that one, as TheCityBuildsItsQueue sees).
        /// </summary>
        [Fact]
        public void AHeroInTheCityLevelsUpAndKeepsHisExperienceWhenHisArmyFoundsIt()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderGenerateHero(empire.Index)));
            Unit hero = empire.GetAgency<DepartmentOfEducation>().Heroes.Single();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderChangeHeroAssignment(empire.Index, hero.GUID, army.GUID)));
            hero.SetPropertyBaseValue(SimulationProperties.UnitExperience, 9f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderColonize(empire.Index, army.GUID, "ArmyActionColonization")));
            Assert.Equal(9f, hero.GetPropertyBaseValue(SimulationProperties.UnitExperience));

            City city = empire.GetAgency<DepartmentOfTheInterior>().Cities.Single();
            ConstructionResearchTests.EndTurn(game);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderChangeHeroAssignment(empire.Index, hero.GUID, city.GUID)));
            List<Event> events = new List<Event>();
            Services.GetService<IEventService>().EventRaise += (sender, e) => events.Add(e.RaisedEvent);
            ConstructionResearchTests.EndTurn(game);
            Assert.Equal(1, hero.Level);
            Assert.Single(events.OfType<EventHeroLevelUp>(), raised => raised.GameEntityGUID == hero.GUID);
            Assert.DoesNotContain(events.OfType<EventUnitLevelUp>(), raised => raised.UnitGuid == hero.GUID);
            EngineLoop.Run(5);
            Assert.Single(Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<NotificationListPanel>().NotificationTable.GetComponentsInChildren<NotificationItem>(), listed => listed.GuiNotification is GuiNotificationHeroLevelUp);
            EngineLoop.Reset();
        }

        /// <summary>
        /// A queued technology is researched with the empire's science at each turn's end (its research stock is
        /// spent on the head of the queue) and unlocked once paid (the granary it unlocks can be queued); a cancelled one leaves the queue.
        /// The technology that opens the next era takes the empire into it, raising EventNewEra once.
        /// </summary>
        [Fact]
        public void AQueuedTechnologyIsResearchedAndUnlocked()
        {
            EngineLoop.Reset();
            global::Game game;
            PlayerController playerController;
            global::Empire empire;
            City city = ConstructionResearchTests.StartWithCity(out game, out playerController, out empire);
            DepartmentOfIndustry.ConstructibleElement granary;
            Assert.True(empire.GetAgency<DepartmentOfIndustry>().TryGetValue("CityImprovementGranary", out granary));
            DepartmentOfScience science = empire.GetAgency<DepartmentOfScience>();
            Ticket ticket;
            foreach (string name in new[] { "TechnologyDefinitionGranary", "TechnologyDefinitionPopulationSacrifice" })
            {
                DepartmentOfScience.ConstructibleElement technology;
                Assert.True(DepartmentOfScience.TryGetTechnology(name, out technology));
                ConstructionResearchTests.Post(playerController, new OrderQueueResearch(empire.Index, technology), out ticket);
                Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            }

            ConstructionResearchTests.Post(playerController, new OrderCancelResearch(empire.Index, science.ResearchQueue.PeekAt(1).GUID), out ticket);
            Assert.Equal(1, science.ResearchQueue.Length);
            ConstructionResearchTests.Post(playerController, new OrderQueueConstruction(empire.Index, city.GUID, granary, string.Empty), out ticket);
            Assert.Equal(PostOrderResponse.PreprocessHasFailed, ticket.PostOrderResponse);
            Construction research = science.ResearchQueue.Peek();
            float net = empire.GetPropertyValue("NetEmpireResearch");
            ConstructionResearchTests.EndTurn(game);
            Assert.Equal(Math.Min(20f, net), research.CurrentConstructionStock[0].Stock);
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireResearch, 20f);
            List<Event> events = new List<Event>();
            Services.GetService<IEventService>().EventRaise += (sender, e) => events.Add(e.RaisedEvent);
            Assert.Equal(1, science.CurrentTechnologyEraNumber);
            ConstructionResearchTests.EndTurn(game);
            Assert.Equal(DepartmentOfScience.ConstructibleElement.State.Researched, science.GetTechnologyState("TechnologyDefinitionGranary"));
            // The granary's technology opens the second era: the empire enters it, once.
            Assert.Equal(2, science.CurrentTechnologyEraNumber);
            Assert.Equal("TechnologyEra2", Assert.Single(events.OfType<EventNewEra>(), raised => raised.Empire == empire).TechnologyEraDefinition.Name.ToString());
            ConstructionResearchTests.Post(playerController, new OrderQueueConstruction(empire.Index, city.GUID, granary, string.Empty), out ticket);
            Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            Assert.Equal(0, science.ResearchQueue.Length);
            Assert.False(science.CanSacrificePopulation());

            EngineLoop.Reset();
        }

        /// <summary>
        /// The empire's money changes at the turn's end by its net (the city's output, a dust worker's too, less
        /// upkeep); a transfer within the stock is made, one beyond it refused.
        /// </summary>
        [Fact]
        public void TheTreasuryCollectsAndRefusesATransferBeyondItsStock()
        {
            EngineLoop.Reset();
            global::Game game;
            PlayerController playerController;
            global::Empire empire;
            City city = ConstructionResearchTests.StartWithCity(out game, out playerController, out empire);
            Ticket ticket;
            ConstructionResearchTests.Post(playerController, new OrderMovePopulation(empire.Index, city.GUID, SimulationProperties.FoodPopulation, SimulationProperties.DustPopulation, 1), out ticket);
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, 100f);
            float stock = empire.GetPropertyValue("EmpireMoneyStock");
            float net = empire.GetPropertyValue("NetEmpireMoney");
            Assert.NotEqual(0f, net);
            ConstructionResearchTests.EndTurn(game);
            stock += net;
            Assert.Equal(stock, empire.GetPropertyValue("EmpireMoneyStock"));

            ConstructionResearchTests.Post(playerController, new OrderTransferResources(empire.Index, "EmpireMoney", -(stock + 1f)), out ticket);
            Assert.Equal(PostOrderResponse.PreprocessHasFailed, ticket.PostOrderResponse);
            ConstructionResearchTests.Post(playerController, new OrderTransferResources(empire.Index, "EmpireMoney", -1f), out ticket);
            Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            Assert.Equal(stock - 1f, empire.GetPropertyValue("EmpireMoneyStock"));
            EngineLoop.Reset();
        }

        /// <summary>
        /// Starts the smallest game and founds a city with the human empire's starting settler army (on its spawn
        /// location); returns the city.
        /// </summary>
        private static City StartWithCity(out global::Game game, out PlayerController playerController, out global::Empire empire)
        {
            game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            empire = (global::Empire)playerController.Empire;
            Ticket ticket;
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            ConstructionResearchTests.Post(playerController, new OrderColonize(empire.Index, army.GUID, "ArmyActionColonization"), out ticket);
            return empire.GetAgency<DepartmentOfTheInterior>().Cities.Single();
        }

        private static void Post(PlayerController playerController, Order order, out Ticket ticket)
        {
            playerController.PostOrder(order, out ticket);
            for (int frame = 0; frame < 200 && !ticket.Raised; frame++)
            {
                EngineLoop.Update();
            }
        }

        /// <summary>
        /// Ends the human empire's turn as the end-turn button does and runs until the next turn's main state.
        /// </summary>
        private static void EndTurn(global::Game game)
        {
            int turn = game.Turn;
            IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
            IEndTurnControl endTurnControl = endTurnService as IEndTurnControl;
            endTurnService.TryToEndTurn();
            for (int frame = 0; frame < 5000; frame++)
            {
                EngineLoop.Update();
                if (game.Turn > turn && endTurnControl.LastGameClientState != null && endTurnControl.LastGameClientState.GetType().Name == "GameClientState_Turn_Main")
                {
                    break;
                }
            }
        }
    }
}
