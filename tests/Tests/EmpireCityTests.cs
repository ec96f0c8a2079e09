/*
 * Tests that start a game through TurnLoopTests.StartNewGame and drive it by posting orders
 * through the human empire's player controller, then check empires, cities, population growth and
 * buy-outs, the bailiff's sales when money runs short, and a mine's yield on the empire and
 * marketplace screens. Every test calls EngineLoop.Reset before it starts and again at its end,
 * because the engine is shared between tests; the "Engine" collection keeps xUnit from running
 * them in parallel. FoundCity, SpawnSettler, Money and WaitFor are helpers that other test classes
 * call too. FoundCity needs the starting settler to be the empire's only army. WaitFor pumps the
 * loop until an order's ticket is raised, so an order's effects are read only after it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Empires, cities and population in a game started as the Player starts it, the orders
    /// posted through the human empire's player controller.
    /// </summary>
    [Collection("Engine")]
    public class EmpireCityTests
    {
        [Fact]
        public void ANewGameMakesAMajorEmpireALobbySlotAndAMinorEmpireAVillageWithTheirAgencies()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::Session session = (global::Session)Services.GetService<ISessionService>().Session;
            List<MajorEmpire> majors = game.Empires.OfType<MajorEmpire>().ToList();
            List<MinorEmpire> minors = game.Empires.OfType<MinorEmpire>().ToList();

            Assert.Equal(2, majors.Count);
            for (int slot = 0; slot < majors.Count; slot++)
            {
                // Majors are compared with the lobby slots index by index, so game.Empires must
                // list the major empires in slot order: the faction decoded from the lobby's
                // "Faction" + slot entry must be the faction of the major at that index.
                Assert.Equal(Faction.Decode(session.GetLobbyData<string>("Faction" + slot, null)).Name, majors[slot].Faction.Name);
                Assert.NotNull(majors[slot].GetAgency<DepartmentOfTheInterior>());
                Assert.NotNull(majors[slot].GetAgency<DepartmentOfTheTreasury>());
            }

            Assert.NotEmpty(minors);
            // Single throws if no region or several regions name the minor, so each minor empire
            // must own exactly one region's village.
            Assert.All(minors, minor => Assert.Same(minor, game.World.Regions.Single(region => region.MinorEmpire == minor).MinorEmpire));
            Assert.All(minors, minor => Assert.NotNull(minor.GetAgency<BarbarianCouncil>()));
            EngineLoop.Reset();
        }

        [Fact]
        public void ASettlerArmyFoundsACityWithDistrictsAndGoes_AColonizationInATakenRegionIsRefused()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            List<Cyrotor.Unity.Event.Event> events = new List<Cyrotor.Unity.Event.Event>();
            // The handler is attached before the city is founded, so the EventColonize raised
            // while the colonization order is processed is captured.
            Services.GetService<IEventService>().EventRaise += (sender, e) => events.Add(e.RaisedEvent);

            // FoundCity relies on this start: one army holding one settler unit.
            Assert.Equal("UnitDesignSettler", empire.GetAgency<DepartmentOfDefense>().Armies.Single().StandardUnits.Single().UnitDesign.Name.ToString());
            City city = EmpireCityTests.FoundCity(game, playerController);
            Assert.Equal(game.World.SpawnLocations[empire.Index], city.WorldPosition);
            Assert.NotEmpty(city.Districts);
            Assert.All(city.Districts, district => Assert.True(district.GUID.IsValid));
            Assert.Same(city, game.GetService<IWorldPositionningService>().GetRegion(city.WorldPosition).City);
            // The settler army is used up by founding the city, so the empire is left with no
            // army.
            Assert.Empty(empire.GetAgency<DepartmentOfDefense>().Armies);
            Assert.Contains(events, raised => raised is EventColonize && ((EventColonize)raised).City == city);

            // The simulation tree: the city sums its districts' output, the empire its cities' population.
            Assert.Equal(city.Districts.Sum(district => district.GetPropertyValue("DistrictIndustry")), city.GetPropertyValue("DistrictIndustry"));
            Assert.True(city.GetPropertyValue("DistrictIndustry") >= 1f);
            Assert.Equal(city.GetPropertyValue(SimulationProperties.Population), empire.GetPropertyValue(SimulationProperties.Population));

            // A second settler in the same region: the action cannot execute and its order is refused.
            Army army = EmpireCityTests.SpawnSettler(game, empire, city.WorldPosition);
            ArmyAction colonization = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization");
            List<StaticString> flags = new List<StaticString>();
            Assert.False(colonization.CanExecute(army, ref flags));
            Assert.Contains(ArmyAction_Colonization.RegionAlreadyColonized, flags);
            Ticket ticket;
            // Execute is still called after CanExecute refused. The order is posted anyway, and
            // the ticket shows that the order's preprocess refuses it by itself. One city remains.
            colonization.Execute(army, playerController, out ticket, null);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.PreprocessHasFailed, ticket.PostOrderResponse);
            Assert.Single(empire.GetAgency<DepartmentOfTheInterior>().Cities);
            EngineLoop.Reset();
        }

        [Fact]
        public void WorkersMoveThePopulationGrowsEachTurnAndABuyOutSpendsMoney_TooLittleMoneyIsRefused()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            City city = EmpireCityTests.FoundCity(game, playerController);
            IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
            // A new city starts with one worker, and that worker is on food.
            Assert.Equal(1f, city.GetPropertyValue(SimulationProperties.Population));
            Assert.Equal(1f, city.GetPropertyValue(SimulationProperties.FoodPopulation));

            Ticket ticket;
            // Moves one worker from food to industry. Both properties are read after the ticket is
            // raised.
            playerController.PostOrder(new OrderMovePopulation(empire.Index, city.GUID, SimulationProperties.FoodPopulation, SimulationProperties.IndustryPopulation, 1), out ticket);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            Assert.Equal(0f, city.GetPropertyValue(SimulationProperties.FoodPopulation));
            Assert.Equal(1f, city.GetPropertyValue(SimulationProperties.IndustryPopulation));

            // One turn: the growth stock takes the city's net growth.
            float growth = city.GetPropertyValue(SimulationProperties.CityGrowthStock) + city.GetPropertyValue("NetCityGrowth");
            int turn = game.Turn;
            endTurnService.TryToEndTurn();
            // Stops only when the turn number has risen and the client is back in
            // GameClientState_Turn_Main, so the orders that follow are posted in the main state.
            // The 5000-frame cap keeps a stuck turn from hanging the test; the assertion below
            // then fails.
            for (int frame = 0; frame < 5000 && !(game.Turn > turn && ((IEndTurnControl)endTurnService).LastGameClientState.GetType().Name == "GameClientState_Turn_Main"); frame++)
            {
                EngineLoop.Update();
            }

            Assert.Equal(turn + 1, game.Turn);
            Assert.Empty(empire.GetAgency<DepartmentOfDefense>().Armies);
            Assert.Equal(growth, city.GetPropertyValue(SimulationProperties.CityGrowthStock));

            // No money: the buy-out is refused; with money it spends the cost, adds a worker and sets the cooldown.
            Assert.Equal(0f, EmpireCityTests.Money(treasury, empire));
            playerController.PostOrder(new OrderBuyOutPopulation(empire.Index, city.GUID), out ticket);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.PreprocessHasFailed, ticket.PostOrderResponse);
            // The cost is read once for this city, and the checks below rely on it. After 100
            // money is transferred, 100 - cost must be left, so the price was taken exactly once.
            float cost = DepartmentOfTheTreasury.GetPopulationBuyOutCost(city);
            Assert.True(cost > 0f);
            treasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, 100f);
            playerController.PostOrder(new OrderBuyOutPopulation(empire.Index, city.GUID), out ticket);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            Assert.Equal(100f - cost, EmpireCityTests.Money(treasury, empire));
            Assert.Equal(2f, city.GetPropertyValue(SimulationProperties.Population));
            // The base value of the cooldown is read, so modifiers on the property do not hide
            // what the buy-out set.
            Assert.Equal(3f, empire.GetPropertyBaseValue(SimulationProperties.PopulationBuyoutCooldown));

            // During the cooldown, or sent by another empire, a buy-out of the city is refused and spends nothing; so is
            // another empire's sacrifice of its population.
            treasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, 1000f);
            // Index of the other major empire. The second and third orders carry that index but
            // target the human's city, and they are posted through the human's controller.
            int other = game.Empires.OfType<MajorEmpire>().First(major => major != empire).Index;
            foreach (Cyrotor.Unity.Game.Orders.Order order in new Cyrotor.Unity.Game.Orders.Order[] { new OrderBuyOutPopulation(empire.Index, city.GUID), new OrderBuyOutPopulation(other, city.GUID), new OrderSacrificePopulation(other, city.GUID) })
            {
                playerController.PostOrder(order, out ticket);
                EmpireCityTests.WaitFor(ticket);
                Assert.Equal(PostOrderResponse.PreprocessHasFailed, ticket.PostOrderResponse);
            }

            // 100 + 1000 - cost: none of the three refused orders spent any money.
            Assert.Equal(1100f - cost, EmpireCityTests.Money(treasury, empire));
            Assert.Equal(2f, city.GetPropertyValue(SimulationProperties.Population));

            // A population gained with the growth stock half way to the next worker keeps it half way (60 to 120, plus 1).
            treasury.TryTransferResources(city, DepartmentOfTheTreasury.Resources.CityGrowth, 40f - city.GetPropertyValue(SimulationProperties.CityGrowthStock));
            // The population is raised straight on its base value. ForceGrowthToCurrentPopulation
            // then recomputes the growth stock, which the next line checks.
            city.SetPropertyBaseValue(SimulationProperties.Population, 3f);
            empire.GetAgency<DepartmentOfTheInterior>().ForceGrowthToCurrentPopulation(city, 2f);
            Assert.Equal(91f, city.GetPropertyValue(SimulationProperties.CityGrowthStock));
            EngineLoop.Reset();
        }

        /// <summary>
        /// An empire holding 3 Iron, with money 3 and a net income of -2, covers the first turn's costs: nothing is
        /// seized, nor is the other empire warned. The next turn begins short (1 - 2), so the empire is warned, and at its
        /// end the bailiff sells: once the empire has researched the resource trade (queued on the first turn), its Iron
        /// before its units, else its settler while its Iron stays. The money is covered again when its report is raised,
        /// and the report, which its panel shows, names what was sold.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnEmpireShortOfMoneyIsWarnedThenItsIronIsSoldOnceItTradesResourcesElseItsUnit_OneWhoseMoneyCoversItsCostsIsNeither(bool researched)
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
            DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
            DepartmentOfScience.ConstructibleElement technology;
            Assert.True(DepartmentOfScience.TryGetTechnology("TechnologyDefinitionMarketplaceResources", out technology));
            if (researched)
            {
                // Only in the researched case is the research paid for and queued, on the first
                // turn; the assertion after the first end of turn checks that it is done.
                treasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireResearch, 30f);
                Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueResearch(empire.Index, technology)));
            }

            Assert.True(treasury.TryTransferResources(empire, "Iron", 3f));
            treasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, 3f);
            // The net income is set on the base value. The empire is then refreshed, so the value
            // is in place before the turn ends.
            empire.SetPropertyBaseValue(SimulationProperties.NetEmpireMoney, -2f);
            empire.Refresh(true);
            List<GameEvent> events = new List<GameEvent>();
            // Starts at -1, so the check after the second turn fails if no bailiff report is
            // raised. The handler records money plus net income only when an EventBailiffReport
            // arrives, and other events leave it unchanged.
            float covered = -1f;
            Services.GetService<IEventService>().EventRaise += (sender, e) =>
            {
                events.Add(e.RaisedEvent as GameEvent);
                covered = (e.RaisedEvent is EventBailiffReport) ? EmpireCityTests.Money(treasury, empire) + empire.GetPropertyValue(SimulationProperties.NetEmpireMoney) : covered;
            };

            ArmyUnitTests.EndTurn(game);
            Assert.Equal(researched, empire.GetAgency<DepartmentOfScience>().CanTradeResourcesAndBoosters());
            // 3 money plus a net income of -2 leaves 1. The costs were covered, so nothing is
            // sold, yet a warning names this empire because the next turn starts short.
            Assert.Equal(1f, EmpireCityTests.Money(treasury, empire));
            Assert.Single(defense.Armies.Single().StandardUnits);
            Assert.DoesNotContain(events, raised => raised is EventBailiffReport);
            Assert.Same(empire, events.OfType<EventBailiffWarning>().Single().Empire);

            ArmyUnitTests.EndTurn(game);
            // On the second turn 1 - 2 would leave -1. When the report is raised, the sale must
            // already have brought money plus net income back to zero or more.
            Assert.True(covered >= 0f);
            // The report is picked for this empire, and it must hold exactly one auction
            // instruction.
            AuctionInstruction sold = Assert.Single(events.OfType<EventBailiffReport>().Single(report => report.Empire == empire).AuctionInstructions);
            string description = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<NotificationPanelBailiffReport>().Description.Text;
            if (researched)
            {
                Assert.Equal(0f, empire.GetPropertyValue("IronStock"));
                Assert.Single(defense.Armies.Single().StandardUnits);
                Assert.Equal(AuctionInstruction.AuctionType.Resource, sold.Priority);
                Assert.Equal("Iron", sold.ItemName);
                Assert.Equal(3, sold.Quantity);
                // The "\n" prefix checks that the sale is written as its own line of the panel's
                // text.
                Assert.Contains("\nSold 3 x Iron", description);
            }
            else
            {
                Assert.Equal(3f, empire.GetPropertyValue("IronStock"));
                // Without the trade technology the Iron stays, and the settler is sold instead,
                // which takes the only army with it.
                Assert.Empty(defense.Armies);
                Assert.Equal(AuctionInstruction.AuctionType.Unit, sold.Priority);
                Assert.Equal("UnitDesignSettler", sold.ItemName);
                Assert.Equal(1, sold.Quantity);
                Assert.Contains("\nSold Settler", description);
            }

            EngineLoop.Reset();
        }

        /// <summary>
        /// The city's region holds an Iron deposit (as every generated region holds one of each deposit); the city
        /// builds its extraction improvement (bought out), and the empire's Iron stock then grows each turn by the mine's
        /// yield. The empire screen's strategic enumerator shows the stock, with its StrategicResource tooltip (the
        /// resource's title); Iron sold on the market is listed under the marketplace's Strategic filter.
        /// </summary>
        [Fact]
        public void ACityMinesTheIronDepositOfItsRegionTheEmpireScreenShowsItsStockAndTheMarketListsItUnderStrategic()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            City city = EmpireCityTests.FoundCity(game, playerController);
            // Single fails unless the city's region holds exactly one Iron deposit.
            PointOfInterest deposit = city.Region.PointOfInterests.Single(pointOfInterest => pointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName == "ResourceDepositIron");
            DepartmentOfIndustry industry = empire.GetAgency<DepartmentOfIndustry>();
            DepartmentOfIndustry.ConstructibleElement mine;
            Assert.True(industry.TryGetValue("PointOfInterestImprovementResourceDepositIron", out mine));
            // The mine is queued at the deposit's own world position.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueConstruction(empire.Index, city.GUID, mine, deposit.WorldPosition, string.Empty)));
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, 1000f);
            // Peek buys out the queue's first entry. After the turn, the deposit must carry the
            // mine, which shows that this entry was the mine.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderBuyoutConstruction(empire.Index, city.GUID, industry.GetConstructionQueue(city).Peek().GUID)));
            ArmyUnitTests.EndTurn(game);
            Assert.Same(mine, deposit.PointOfInterestImprovement);
            // A mine yields 1 Iron, so the stock checked after the next turn is the earlier stock
            // plus 1.
            Assert.Equal(1f, empire.GetPropertyValue("NetIron"));
            float iron = empire.GetPropertyValue("IronStock");
            ArmyUnitTests.EndTurn(game);
            Assert.Equal(iron + 1f, empire.GetPropertyValue("IronStock"));

            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            guiService.Show(typeof(GameEmpireScreen), new object[0]);
            EngineLoop.Run(3);
            ResourceEnumerator strategic = guiService.GetGuiPanel<GameEmpireScreen>().StrategicResourcesEnumerator;
            Assert.False(strategic.NoResourceDiscoveredLabel.AgeTransform.Visible);
            // Only one stock in the strategic enumerator is visible, and it is Iron's.
            ResourceGuiStock stock = strategic.GetComponentsInChildren<ResourceGuiStock>(false).Single(shown => !shown.Hidden);
            // The label must match the float's own ToString of the stock, with no added format.
            Assert.Equal((iron + 1f).ToString(), stock.QuantityLabel.Text);
            global::GuiTooltipManager tooltips = (global::GuiTooltipManager)Services.GetService<Cyrotor.Unity.Gui.IGuiTooltipService>();
            // The tooltip is shown with the stock's own class, content and client data, anchored
            // at the cursor, as hovering over the stock would do. Two frames are run before its
            // sections are read.
            tooltips.ShowTooltip(stock.AgeTransform.AgeTooltip.Class, stock.AgeTransform.AgeTooltip.Content, stock.AgeTransform.AgeTooltip.ClientData, tooltips.GetCursorTooltipAnchor(), tooltips.GetCursorTooltipAnchorMode(), 0f, false);
            EngineLoop.Run(2);
            Assert.Equal("StrategicResource", stock.AgeTransform.AgeTooltip.Class);
            Assert.Equal(new[] { "Iron" }, CursorTests.ShownSections(tooltips).Single(section => section.Key == "PanelFeatureTitle").Value);

            // One Iron is put on sale before the marketplace opens. The screen must then open on
            // the Strategic filter and show this single Iron line.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSelloutTradableResource(empire.Index, "Iron", 1f)));
            guiService.GetGuiPanel<ControlBanner>().ScreenToggles[(int)GameScreenType.Marketplace].Click();
            EngineLoop.Run(3);
            GameMarketplaceScreen marketplace = guiService.GetGuiPanel<GameMarketplaceScreen>();
            Assert.Equal("Strategic", marketplace.FiltersContainer.SelectedCategory.ToString());
            Assert.Equal("Iron", ((TradableResource)marketplace.TradablesContainer.GetComponentsInChildren<TradableLine>(false).Single().Tradable).ResourceName.ToString());
            EngineLoop.Reset();
        }

        /// <summary>
        /// Has the empire's starting settler army (spawned on its spawn location at the first turn) execute its
        /// colonization action.
        /// </summary>
        internal static City FoundCity(global::Game game, PlayerController playerController)
        {
            // Precondition: the empire's only army is its starting settler. Single throws once it
            // has none or more than one.
            global::Empire empire = (global::Empire)playerController.Empire;
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            Assert.Equal(game.World.SpawnLocations[empire.Index], army.WorldPosition);
            ArmyAction colonization = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization");
            List<StaticString> flags = new List<StaticString>();
            // The colonization must be possible on the spawn location before it is executed.
            // Otherwise the test fails here rather than on the ticket.
            Assert.True(colonization.CanExecute(army, ref flags));
            Ticket ticket;
            colonization.Execute(army, playerController, out ticket, null);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            // Single assumes that this call founds the empire's first city.
            return empire.GetAgency<DepartmentOfTheInterior>().Cities.Single();
        }

        /// <summary>
        /// A settler army made as a cheat would: the empire's department of defense makes the army, the settler design
        /// its unit.
        /// </summary>
        internal static Army SpawnSettler(global::Game game, global::Empire empire, WorldPosition position)
        {
            // The army and its unit each get a fresh GUID from the game's entity repository.
            IGameEntityRepositoryService repository = game.GetService<IGameEntityRepositoryService>();
            Army army = empire.GetAgency<DepartmentOfDefense>().CreateArmy(repository.GenerateGUID(), position);
            UnitDesign design;
            Databases.GetDatabase<UnitDesign>(false).TryGetValue("UnitDesignSettler", out design);
            Unit unit = DepartmentOfDefense.CreateUnitByDesign(repository.GenerateGUID(), design);
            // The unit is registered in the repository before it is added to the army.
            repository.Register(unit);
            army.AddUnit(unit);
            return army;
        }

        /// <summary>
        /// Returns the empire's EmpireMoney stock, read from its simulation object. The read must
        /// succeed, so a missing stock fails the test instead of reading as zero.
        /// </summary>
        internal static float Money(DepartmentOfTheTreasury treasury, global::Empire empire)
        {
            float money;
            Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, out money, false));
            return money;
        }

        internal static void WaitFor(Ticket ticket)
        {
            // Pumps the engine one frame at a time, for at most 200 frames, until the ticket is
            // raised. Callers then read the ticket's PostOrderResponse.
            for (int frame = 0; frame < 200 && !ticket.Raised; frame++)
            {
                EngineLoop.Update();
            }

            // A ticket that is still not raised after 200 frames fails the test here.
            Assert.True(ticket.Raised);
        }
    }
}
