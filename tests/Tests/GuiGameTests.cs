using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The GUI in a game started as the Player starts it: panels shown as the game shows them, controls clicked as
    /// the scene wires them, the orders they post processed in the game.
    /// </summary>
    [Collection("Engine")]
    public class GuiGameTests
    {
        /// <summary>
        /// The starting settler army's panel, shown as the world screen shows it for the army cursor, lists its unit;
        /// the colonization action is offered and its button founds the city.
        /// </summary>
        [Fact]
        public void TheArmyPanelListsTheSettlerAndItsColonizeButtonFoundsACity()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::Empire empire = (global::Empire)game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            MetaPanelArmy panel = guiService.GetGuiPanel<MetaPanelArmy>();
            panel.Bind(army);
            panel.Show(army);
            EngineLoop.Run(5);

            Assert.True(panel.IsVisible);
            Assert.Same(army, panel.ArmyContentPanel.Army);
            Assert.Same(army.StandardUnits.Single(), panel.ArmyContentPanel.UnitsTable.GetComponentsInChildren<UnitGuiItem>(false).Single().GuiUnit.Unit);
            ArmyActionButton colonize = panel.ArmyControlPanel.ActionsTable.GetComponentsInChildren<ArmyActionButton>(false).Single(button => button.ArmyAction.Name == "ArmyActionColonization");
            Assert.True(colonize.ActionButton.AgeTransform.Enable);
            colonize.ActionButton.Click();
            GuiGameTests.Run(() => empire.GetAgency<DepartmentOfTheInterior>().Cities.Count == 1);
            Assert.Equal(army.WorldPosition, empire.GetAgency<DepartmentOfTheInterior>().Cities.Single().WorldPosition);
            EngineLoop.Reset();
        }

        /// <summary>
        /// Selecting a city shows its city screen with its population, worker split and queue; a drag of its worker
        /// to the industry group moves it (OrderMovePopulation), a construction clicked in the options list is queued
        /// (OrderQueueConstruction) and listed, and the rename box renames the city's region.
        /// </summary>
        [Fact]
        public void TheCityScreenShowsTheCityItsWorkersMoveAConstructionIsQueuedAndTheCityIsRenamed()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            City city = EmpireCityTests.FoundCity(game, game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController);
            Services.GetService<global::IViewService>().SelectAndCenter(city, true);
            EngineLoop.Run(5);

            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            MetaPanelCity panel = guiService.GetGuiPanel<MetaPanelCity>();
            Assert.Same(panel, guiService.GetGuiPanel<GameWorldScreen>().CurrentMetaPanel);
            Assert.True(panel.IsVisible && panel.CityWorkersPanel.IsVisible);
            Assert.Equal("1", panel.CityInfoPanel.PopulationValue.Text);
            WorkersGroup food = panel.CityWorkersPanel.WorkersGroups[0];
            Assert.Equal(1, food.WorkersTable.GetChildren().Count(symbol => symbol.Alpha == 1f));

            // The drag loop's press on the food worker, move, and release over the industry group.
            panel.CityWorkersPanel.DragWorkers(food.WorkersTable.GetChildren()[0].GetComponent<WorkerSymbol>());
            guiService.GetGuiPanel<WorkersDragPanel>().StartDrag();
            panel.CityWorkersPanel.DropWorkers(panel.CityWorkersPanel.WorkersGroups[1].WorkersTable);
            GuiGameTests.Run(() => city.GetPropertyValue(SimulationProperties.IndustryPopulation) == 1f);
            Assert.Equal(0f, city.GetPropertyValue(SimulationProperties.FoodPopulation));
            Assert.Equal(1, panel.CityWorkersPanel.WorkersGroups[1].WorkersTable.GetChildren().Count(symbol => symbol.Alpha == 1f));

            CityOptionsPanel options = panel.GetComponentsInChildren<CityOptionsPanel>(true).Single();
            AgeControlButton option = options.OptionsTable.GetComponentsInChildren<AgeControlButton>(false).First();
            option.Click();
            ConstructionQueue queue = city.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city);
            GuiGameTests.Run(() => queue.Length > 0);
            Assert.Same(option.OnActivateDataObject, queue.PeekAt(0).ConstructibleElement);
            Assert.Equal(queue.PeekAt(0).GUID, panel.GetComponentsInChildren<QueueGuiItem>(false).Single().ConstructionGUID);
            // The queue's turn estimate passes on what is left of a stock after an entry it covers.
            IConstructionCost cost = queue.PeekAt(0).ConstructibleElement.Costs.First(each => !each.Instant && !each.InstantOnCompletion);
            List<ConstructionResourceStock> surplus = new List<ConstructionResourceStock> { new ConstructionResourceStock(cost.ResourceName) { Stock = 1000f } };
            int turns; float stock, total; bool prerequisites;
            QueueGuiItem.GetConstructionTurnInfos(city, queue.PeekAt(0), surplus, out turns, out stock, out total, out prerequisites);
            Assert.Equal(1000f + stock - total, surplus[0].Stock);

            // The region panel's rename button, as the scene wires it.
            AgeControlButton rename = new GameObject("RenameButton").AddComponent<AgeControlButton>();
            rename.OnActivateMethod = "OnRenameCityCB";
            rename.OnActivateObject = guiService.GetGuiPanel<RegionPanel>().gameObject;
            rename.Click();
            EngineLoop.Run(2);
            CityNameModalPanel renamePanel = guiService.GetGuiPanel<CityNameModalPanel>();
            Assert.True(renamePanel.IsVisible);
            // The scene holds the text field's label and wires its validation to the panel.
            new GameObject("Label").AddComponent<AgePrimitiveLabel>().transform.parent = renamePanel.NameTextField.transform;
            renamePanel.NameTextField.OnValidateMethod = "OnValidateCB";
            renamePanel.NameTextField.ReplaceInputText("Gui Town");
            renamePanel.NameTextField.Validate();
            GuiGameTests.Run(() => city.Region.LocalizedName == "Gui Town");
            Assert.False(renamePanel.IsVisible);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The research screen, shown as the control banner shows it, lists the technologies not researched yet by title;
        /// a technology's toggle selects it and the Research button queues it (OrderQueueResearch), which its row shows.
        /// </summary>
        [Fact]
        public void TheResearchScreenListsTheTechnologiesAndItsButtonQueuesTheSelectedOne()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            DepartmentOfScience science = ((global::Empire)game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire).GetAgency<DepartmentOfScience>();
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            guiService.Show(typeof(GameResearchScreen), new object[0]);
            EngineLoop.Run(3);

            GameResearchScreen screen = guiService.GetGuiPanel<GameResearchScreen>();
            Assert.True(screen.IsVisible);
            TechnologyFrame frame = screen.TechnologiesTable.GetComponentsInChildren<TechnologyFrame>(false).First();
            Assert.Equal(DepartmentOfScience.GetTechnologyTitle(frame.TechnologyDefinition), frame.TechnologyTitle.Text);
            Assert.Equal("Parley", string.Join(" ", frame.TechnologyTitle.TextLines));
            Assert.NotEqual(DepartmentOfScience.ConstructibleElement.State.Researched, science.GetTechnologyState(frame.TechnologyDefinition));
            frame.SelectionToggle.Click();
            Assert.True(screen.ResearchButton.Enable);
            AgeControlButton research = screen.ResearchButton.GetComponent<AgeControlButton>();
            research.OnActivateMethod = "OnResearchCB";
            research.OnActivateObject = screen.gameObject;
            research.Click();
            GuiGameTests.Run(() => science.ResearchQueue.Contains(frame.TechnologyDefinition));
            Assert.NotEqual(DepartmentOfScience.GetTechnologyTitle(frame.TechnologyDefinition), frame.TechnologyTitle.Text);
            Assert.False(screen.ResearchButton.Enable);
            EngineLoop.Reset();
        }

        /// <summary>
        /// A generated hero is listed, by his body's title, by the hero selection panel that the army's commander slot opens; choosing him
        /// assigns him to the army (OrderChangeHeroAssignment), and his card's button opens his inspection.
        /// </summary>
        [Fact]
        public void TheCommanderSlotListsTheHeroAssignsHimAndOpensHisInspection()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderGenerateHero(empire.Index)));
            Unit hero = empire.GetAgency<DepartmentOfEducation>().Heroes.Single();
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            MetaPanelArmy panel = guiService.GetGuiPanel<MetaPanelArmy>();
            panel.Bind(army);
            panel.Show(army);
            EngineLoop.Run(5);

            ArmyCommanderPanel commander = panel.ArmyCommanderPanel;
            commander.AssignmentButton.OnActivateObject = commander.gameObject;
            commander.AssignmentButton.Click();
            EngineLoop.Run(3);
            HeroSelectionModalPanel selection = guiService.GetGuiPanel<HeroSelectionModalPanel>();
            Assert.True(selection.IsVisible);
            AgeTransform line = selection.HeroesTable.GetChildren().Single(child => child.Visible);
            Assert.Equal(hero.UnitDesign.LocalizedName, line.GetComponent<AgePrimitiveLabel>().Text);
            Assert.Equal("Hero", string.Join(" ", line.GetComponent<AgePrimitiveLabel>().TextLines));
            line.GetComponent<AgeControlToggle>().Click();
            Assert.True(selection.SelectButton.Enable);
            AgeControlButton select = selection.SelectButton.GetComponent<AgeControlButton>();
            select.OnActivateMethod = "OnSelectCB";
            select.OnActivateObject = selection.gameObject;
            select.Click();
            GuiGameTests.Run(() => army.Hero == hero);
            EngineLoop.Run(3);
            Assert.False(selection.IsVisible);
            Assert.Same(hero, commander.HeroCard.GuiHero.Unit);

            commander.HeroCard.HeroInspectionButton.Click();
            EngineLoop.Run(3);
            HeroInspectionModalPanel inspection = guiService.GetGuiPanel<HeroInspectionModalPanel>();
            Assert.True(inspection.IsVisible);
            Assert.True(inspection.GetComponentsInChildren<SkillTreePanel>(false).Single().IsVisible);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The control banner's toggles open the diplomacy screen (an ambassador slot a rival empire, drawn from the
        /// relation's state, named by its faction's title), whose slot opens the negotiation screen with that rival and the
        /// terms each side can provide, the marketplace screen (a line a
        /// tradable of the shown category) and the quest screen (a row a quest of the journal).
        /// </summary>
        [Fact]
        public void TheBannerOpensTheDiplomacyNegotiationMarketplaceAndQuestScreensWithTheirData()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            // A quest in the journal: the settling quest begins at the turn start after a research (as QuestTests.AQuestBeginsAtTheTurnStartItsStepAdvancesOnAGameEventAndItsRewardIsGiven).
            DepartmentOfScience.ConstructibleElement technology;
            Assert.True(DepartmentOfScience.TryGetTechnology("TechnologyDefinitionPopulationSacrifice", out technology));
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireResearch, 30f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueResearch(empire.Index, technology)));
            ArmyUnitTests.EndTurn(game);
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            ControlBanner banner = guiService.GetGuiPanel<ControlBanner>();
            banner.ScreenToggles[(int)GameScreenType.Diplomacy].Click();
            EngineLoop.Run(3);
            GameDiplomacyScreen diplomacy = guiService.GetGuiPanel<GameDiplomacyScreen>();
            Assert.True(diplomacy.IsVisible);
            global::Empire rival = game.Empires.First(other => other is MajorEmpire && other != empire);
            AmbassadorGuiSlot slot = diplomacy.AmbassadorsTable.GetComponentsInChildren<AmbassadorGuiSlot>(false).First();
            bool known = empire.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(rival).State.Name != DiplomaticRelationState.Names.Unknown;
            Assert.Equal(known, slot.NormalImage.Image == null || !slot.NormalImage.Image.name.EndsWith("ambassadorUnknownLarge"));
            Assert.Equal("Riverfolk", slot.AgeTransform.AgeTooltip.Content);
            slot.gameObject.SendMessage("OnClickedCB", slot.gameObject);
            EngineLoop.Run(3);
            GameNegotiationScreen negotiation = guiService.GetGuiPanel<GameNegotiationScreen>();
            Assert.True(negotiation.IsVisible && !diplomacy.IsVisible);
            Assert.Equal(rival.LocalizedName, negotiation.OtherEmpireName.Text);
            // The terms that each side can provide, one category tab a kind of term: the player's first tab lists war and peace.
            Assert.True(negotiation.EmpireTermOptionsPanel.IsVisible && negotiation.OtherEmpireTermOptionsPanel.IsVisible);
            Assert.Equal(new[] { "Treaty", "Resource", "Booster", "City", "Technology" }, negotiation.EmpireTermOptionsPanel.FiltersContainer.Filters.Select(filter => (string)filter.Category));
            TermOptionsListPanel treaties = (TermOptionsListPanel)negotiation.EmpireTermOptionsPanel.SubPanelsContainer.SubPanels.Single(panel => panel.IsVisible);
            Assert.Equal("Treaty", (string)treaties.Category);
            Assert.Equal(new[] { "ColdWarToWar", "DiplomaticTermPeace" }, treaties.TermOptionsTable.GetComponentsInChildren<TermOptionLine>(false).Select(line => (string)line.TermOption.Definition.Name).OrderBy(name => name));

            // A hero on sale on the market, listed under the Hero filter (the settling quest, complete by now, gave one too).
            Assert.True(ArmyUnitTests.Post(playerController, new OrderGenerateHero(empire.Index)));
            Tradable tradable = game.Services.GetService<ITradeManagementService>().CreateNewTradableHero(empire.GetAgency<DepartmentOfEducation>().Heroes.Last());
            banner.ScreenToggles[(int)GameScreenType.Marketplace].Click();
            EngineLoop.Run(3);
            GameMarketplaceScreen marketplace = guiService.GetGuiPanel<GameMarketplaceScreen>();
            Assert.True(marketplace.IsVisible);
            // The Hero filter's button, shown as its category has an offer, selects it; no other category lists the hero.
            marketplace.FiltersContainer.GetFilter("Hero").SendMessage("OnSwitchFilterCB", marketplace.gameObject);
            EngineLoop.Run(2);
            Assert.Same(tradable, marketplace.TradablesContainer.GetComponentsInChildren<TradableLine>(false).Single().Tradable);

            banner.ScreenToggles[(int)GameScreenType.Quest].Click();
            EngineLoop.Run(3);
            GameQuestScreen quests = guiService.GetGuiPanel<GameQuestScreen>();
            Assert.True(quests.IsVisible);
            Assert.Same(empire.GetAgency<DepartmentOfInternalAffairs>().QuestJournal, quests.QuestJournal);
            // The All filter lists the settling quest (and the side quest its completion triggered), whatever its state, and shows it.
            quests.FilterTable.GetChildren()[0].GetComponent<AgeControlToggle>().Click();
            Quest quest = quests.QuestTable.GetComponentsInChildren<QuestItem>(false).First().Quest;
            Assert.Equal("QuestSettle", quest.QuestDefinition.Name.ToString());
            Assert.Same(quest, quests.CurrentQuest);
            Assert.NotEmpty(quests.CurrentQuestTitle.Text);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The unit design modal, opened over the army panel for the army's unit, closes on its Close button
        /// (OnCloseCB) and on Escape held for a frame (the GUI service's cancel request reaches the topmost modal).
        /// </summary>
        [Fact]
        public void TheUnitDesignModalClosesOnItsCloseButtonAndOnEscape()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::Empire empire = (global::Empire)game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            MetaPanelArmy panel = guiService.GetGuiPanel<MetaPanelArmy>();
            panel.Bind(army);
            panel.Show(army);
            UnitDesignModalPanel modal = guiService.GetGuiPanel<UnitDesignModalPanel>();
            AgeControlButton close = new GameObject("CloseButton").AddComponent<AgeControlButton>();
            close.OnActivateMethod = "OnCloseCB";
            close.OnActivateObject = modal.gameObject;
            foreach (System.Action cancel in new System.Action[] { () => close.Click(), () => WorldViewTests.Press(KeyCode.Escape) })
            {
                guiService.Show(typeof(UnitDesignModalPanel), army.StandardUnits.Single().UnitDesign);
                EngineLoop.Run(3);
                Assert.True(modal.IsVisible);
                Assert.Same(modal, Services.GetService<Cyrotor.Unity.Gui.GuiModalManager>().CurrentModalPanel);
                cancel();
                EngineLoop.Run(3);
                Assert.False(modal.IsVisible);
                Assert.Null(Services.GetService<Cyrotor.Unity.Gui.GuiModalManager>().CurrentModalPanel);
                Assert.True(panel.IsVisible);
            }

            EngineLoop.Reset();
        }

        /// <summary>
        /// The empire screen, shown as the control banner shows it, shows its plan panel (a slider a plan class) and its
        /// strategic, luxury and booster enumerators, which took the game with it (the empire holds no strategic or luxury
        /// resource yet: each says so); its effects list an active booster's.
        /// </summary>
        [Fact]
        public void TheEmpireScreenShowsItsPlanPanelAndItsResourceAndBoosterEnumerators()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            City city = EmpireCityTests.FoundCity(game, playerController);
            OrderBuyoutAndActivateBooster order = new OrderBuyoutAndActivateBooster(playerController.Empire.Index, "BoosterSacrificePopulation", 0UL);
            order.TargetGUID = (ulong)city.GUID;
            Assert.True(ArmyUnitTests.Post(playerController, order));
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            guiService.Show(typeof(GameEmpireScreen), new object[0]);
            EngineLoop.Run(3);

            GameEmpireScreen screen = guiService.GetGuiPanel<GameEmpireScreen>();
            Assert.True(screen.IsVisible && screen.EmpirePlanPanel.IsVisible);
            Assert.Equal(4, screen.EmpirePlanPanel.GetComponentsInChildren<AgeControlSliderRadial>(false).Length);
            foreach (ResourceEnumerator resources in new[] { screen.StrategicResourcesEnumerator, screen.LuxuryResourcesEnumerator })
            {
                Assert.True(resources.IsVisible && resources.NoResourceDiscoveredLabel.AgeTransform.Visible);
            }

            Assert.True(screen.BoostersEnumerator.IsVisible);
            Assert.Same(screen.Empire, screen.BoostersEnumerator.Empire);
            string[] effects = screen.BonusEffectsMapper.EffectsList.GetComponentsInChildren<GuiEffectItem>(false).Select(item => item.Value.Text).ToArray();
            Assert.Contains("+2 CityIndustry on ClassCity", effects);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The city governor's drop list, shown with the city's screen, offers no speciality and the two that the GUI
        /// shows; picking one sets the city's administration speciality (OrderChangeAdministrationSpeciality), an unknown one
        /// is refused. For an empire with the affinity faction trait, the empire screen's affinity drop list, confirmed, chooses
        /// its affinity strategic resource (OrderSelectAffinityStrategicResource); the remove order takes it back; a resource
        /// that is not strategic is refused.
        /// </summary>
        [Fact]
        public void TheGovernorsDropListSetsTheCitysSpecialityAndTheAffinityResourceIsChosenAndRemoved()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            City city = EmpireCityTests.FoundCity(game, playerController);
            Services.GetService<global::IViewService>().SelectAndCenter(city, true);
            EngineLoop.Run(5);
            AIDropList dropList = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<MetaPanelCity>().CityGovernorPanel.AIDropList;
            Assert.Same(city, dropList.City);
            Assert.Equal(3, dropList.AItype.ImageTable.Length);
            // The scene wires the list's selection to its drop list.
            dropList.AItype.OnSelectionMethod = "OnAIChoiceCB";
            dropList.AItype.OnSelectionObject = dropList.gameObject;
            dropList.AItype.Select(1);
            GuiGameTests.Run(() => city.AdministrationSpeciality == "Enhance");
            Assert.False(ArmyUnitTests.Post(playerController, new OrderChangeAdministrationSpeciality(city.GUID, "Nothing")));

            // The faction trait that offers the affinity choice on the empire screen (no shipped faction has it).
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
            empire.SimulationObject.Tags.AddTag("FactionTraitAffinityStrategic");
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            GameEmpireScreen empireScreen = guiService.GetGuiPanel<GameEmpireScreen>();
            guiService.Show(typeof(GameEmpireScreen), new object[0]);
            EngineLoop.Run(3);
            empireScreen.AffinityStrategicResourceDropList.OnSelectionMethod = "OnChooseAffinityStrategicResource";
            empireScreen.AffinityStrategicResourceDropList.OnSelectionObject = empireScreen.gameObject;
            empireScreen.AffinityStrategicResourceDropList.Select(0);
            EngineLoop.Run(2);
            AgeControlButton yes = MessagePanel.Instance.ButtonsProperties.ButtonProperties[0].Button;
            yes.OnActivateMethod = "OnButton1CB";
            yes.OnActivateObject = MessagePanel.Instance.gameObject;
            yes.Click();
            GuiGameTests.Run(() => treasury.GetAffinityStrategicResource() != null);
            Assert.Equal("Iron", treasury.GetAffinityStrategicResource().Name.ToString());
            Assert.True(ArmyUnitTests.Post(playerController, new OrderRemoveAffinityStrategicResource(empire.Index, "Iron")));
            Assert.Null(treasury.GetAffinityStrategicResource());
            Assert.False(ArmyUnitTests.Post(playerController, new OrderSelectAffinityStrategicResource(empire.Index, "EmpireMoney")));
            EngineLoop.Reset();
        }

        /// <summary>
        /// My city of three workers takes a governor state from the city screen's drop list, as a click does: at each
        /// following AI turn the AI places its workers (whole numbers that sum to the population, not as I placed them) and
        /// the empire's stocks stay numbers, so a queued technology is researched. The empty entry leaves the workers as I
        /// place them. (An unknown state is refused: TheGovernorsDropListSetsTheCitysSpecialityAndTheAffinityResourceIsChosenAndRemoved.)
        /// </summary>
        [Fact]
        public void AGovernedCitysWorkersArePlacedByTheAIAndResearchGoesOn_NoGovernorLeavesThemAsPlaced()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
            City city = EmpireCityTests.FoundCity(game, playerController);
            DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
            float growthMin, growthMax;
            interior.GetGrowthLimits(3f, out growthMin, out growthMax);
            treasury.TryTransferResources(city, DepartmentOfTheTreasury.Resources.CityGrowth, growthMin);
            interior.ComputeCityPopulation(city);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderMovePopulation(empire.Index, city.GUID, SimulationProperties.FoodPopulation, SimulationProperties.DustPopulation, 3)));
            float[] placed = AILayer_AmasCity.PopulationAgentNames.Select(name => city.GetPropertyValue(name)).ToArray();
            DepartmentOfScience.ConstructibleElement technology;
            Assert.True(DepartmentOfScience.TryGetTechnology("TechnologyDefinitionGranary", out technology));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueResearch(empire.Index, technology)));

            Services.GetService<global::IViewService>().SelectAndCenter(city, true);
            EngineLoop.Run(5);
            AIDropList dropList = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<MetaPanelCity>().CityGovernorPanel.AIDropList;
            dropList.AItype.OnSelectionMethod = "OnAIChoiceCB";
            dropList.AItype.OnSelectionObject = dropList.gameObject;
            dropList.AItype.Select(2);
            GuiGameTests.Run(() => city.AdministrationSpeciality == "Increase_UnitProduction");
            for (int turn = 0; turn < 2; turn++)
            {
                ArmyUnitTests.EndTurn(game);
                float[] split = AILayer_AmasCity.PopulationAgentNames.Select(name => city.GetPropertyValue(name)).ToArray();
                Assert.NotEqual(placed, split);
                Assert.All(split, workers => Assert.Equal((float)System.Math.Floor(workers), workers));
                Assert.Equal(3f, split.Sum());
                foreach (Cyrotor.StaticString resource in new[] { DepartmentOfTheTreasury.Resources.EmpireMoney, DepartmentOfTheTreasury.Resources.EmpireResearch, DepartmentOfTheTreasury.Resources.EmpirePoint })
                {
                    float stock;
                    Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, resource, out stock, false));
                    Assert.False(float.IsNaN(stock));
                }

                if (turn == 0)
                {
                    treasury.TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireResearch, 20f);
                }
            }

            Assert.Equal(DepartmentOfScience.ConstructibleElement.State.Researched, empire.GetAgency<DepartmentOfScience>().GetTechnologyState(technology));

            // No governor: the workers stay where I place them.
            dropList.AItype.Select(0);
            GuiGameTests.Run(() => Cyrotor.StaticString.IsNullOrEmpty(city.AdministrationSpeciality));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderMovePopulation(empire.Index, city.GUID, AILayer_AmasCity.PopulationAgentNames.First(name => city.GetPropertyValue(name) > 0f), SimulationProperties.CityPointPopulation, 1)));
            placed = AILayer_AmasCity.PopulationAgentNames.Select(name => city.GetPropertyValue(name)).ToArray();
            ArmyUnitTests.EndTurn(game);
            Assert.Equal(placed, AILayer_AmasCity.PopulationAgentNames.Select(name => city.GetPropertyValue(name)).ToArray());
            EngineLoop.Reset();
        }

        /// <summary>
        /// In a hosted network session the overlay shows the players-sync panel; at the turn's end the host's
        /// client reports its diagnostics to its server, and the panel lists the human player, synchronized.
        /// </summary>
        [Fact]
        public void TheHostsPlayersSyncPanelListsTheHumanPlayerWithItsState()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main", false, true);
            PlayersSyncStatusPanel panel = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<PlayersSyncStatusPanel>();
            Assert.True(panel.IsVisible);
            ArmyUnitTests.EndTurn(game);

            PlayerSyncStatusLine line = panel.PlayerSyncStatusTable.GetComponentsInChildren<PlayerSyncStatusLine>(false).Single();
            Player player = game.GetService<IPlayerRepositoryService>().Single(candidate => candidate.Type == PlayerType.Human);
            Assert.Equal(player.LocalizedName, line.PlayerNameLabel.Text);
            Assert.Equal(SynchronizationState.Synchronized, player.SynchronizationState);
            Assert.Equal(Color.green, line.SyncStatusImage.TintColor);
            EngineLoop.Reset();
        }

        /// <summary>
        /// A tooltip is built from the sections that Gui/Tooltips.xml gives its class: a city's district as the
        /// world cursor shows it (its title and the effects of its tile), a unit (the hero's portrait in the army's
        /// commander slot) and a constructible (hovering the city queue's item: its title and cost).
        /// </summary>
        [Fact]
        public void HoveringACityAUnitAndAConstructibleBuildsTheirTooltipsFromTheirSections()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            City city = EmpireCityTests.FoundCity(game, playerController);
            global::GuiTooltipManager tooltips = (global::GuiTooltipManager)Services.GetService<Cyrotor.Unity.Gui.IGuiTooltipService>();
            System.Func<List<Cyrotor.Unity.Gui.GuiPanelFeature>> shown = () => tooltips.GetComponentsInChildren<Cyrotor.Unity.Gui.GuiPanelFeature>(true).Where(feature => feature.IsVisible).ToList();
            District district = city.Districts[0];
            tooltips.ShowTooltip("District", district.Type.ToString(), district, tooltips.GetCursorTooltipAnchor(), tooltips.GetCursorTooltipAnchorMode(), 0, false);
            EngineLoop.Run(2);
            Assert.Equal(new[] { "PanelFeatureTitle", "PanelFeatureTerrainTitle", "PanelFeatureEffects_WorldPosition" }, shown().Select(feature => feature.GetType().Name));
            Assert.True(shown().All(feature => feature.IsVisible && feature.AgeTransform.Enable));
            Assert.Equal("Center", ((PanelFeatureTitle)shown()[0]).Title.Text);
            // The terrain and biome descriptors of the district's tile, as the effect parser writes them ("+1 DistrictFood").
            string[] effects = ((PanelFeatureEffects)shown()[2]).EffectMapper.EffectsList.GetComponentsInChildren<GuiEffectItem>(false).Select(item => item.Value.Text).ToArray();
            Assert.NotEmpty(effects);
            Assert.All(effects, text => Assert.Matches(@"^[+-]\d+ District(Food|Industry)$", text));

            Assert.True(ArmyUnitTests.Post(playerController, new OrderGenerateHero(empire.Index)));
            Unit hero = empire.GetAgency<DepartmentOfEducation>().Heroes.Single();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderChangeHeroAssignment(empire.Index, hero.GUID, city.GUID)));
            Services.GetService<global::IViewService>().SelectAndCenter(city, true);
            EngineLoop.Run(5);
            MetaPanelCity panel = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<MetaPanelCity>();
            AgeTooltip portrait = panel.CityGovernorPanel.HeroCard.HeroPortrait.AgeTransform.AgeTooltip;
            tooltips.ShowTooltip(portrait.Class, portrait.Content, portrait.ClientData, portrait.Anchor, portrait.AnchorMode, 0, false);
            EngineLoop.Run(2);
            Assert.Equal(new[] { "PanelFeatureTitle", "PanelFeatureExperience", "PanelFeatureAttributes" }, shown().Select(feature => feature.GetType().Name));
            Assert.Equal(portrait.Content, ((PanelFeatureTitle)shown()[0]).Title.Text);
            Assert.Equal(new[] { "Health", "Attack" }, shown()[2].GetComponentsInChildren<FeatureItemAttribute>(false).Select(attribute => attribute.Title.Text));
            Assert.Equal(hero.GetPropertyValue(SimulationProperties.Attack).ToString(), shown()[2].GetComponentsInChildren<FeatureItemAttribute>(false)[1].Value.Text);

            panel.GetComponentsInChildren<CityOptionsPanel>(true).Single().OptionsTable.GetComponentsInChildren<AgeControlButton>(false).First().Click();
            GuiGameTests.Run(() => panel.GetComponentsInChildren<QueueGuiItem>(false).Any());
            QueueGuiItem item = panel.GetComponentsInChildren<QueueGuiItem>(false).Single();
            item.CancelButton.MouseEnter(Vector2.zero);
            EngineLoop.Run(2);
            Assert.Equal(new[] { "PanelFeatureTitle", "PanelFeatureCost" }, shown().Select(feature => feature.GetType().Name));
            Assert.Equal("Workshop", string.Join(" ", ((PanelFeatureTitle)shown()[0]).Title.TextLines));
            Assert.NotEmpty(((PanelFeatureCost)shown()[1]).CostValue.Text);
            item.CancelButton.MouseLeave(Vector2.zero);
            EngineLoop.Run(1);
            Assert.Empty(shown());
            EngineLoop.Reset();
        }

        /// <summary>
        /// The pause screen's Quit, answered No, keeps the game; answered Yes, it leaves for the out-game state, which
        /// closes the session: the game is released, no game screen or overlay stays shown, and the out-game view plays
        /// the menu music. The game-ended panel's quit leaves the same way.
        /// </summary>
        [Fact]
        public void QuitClosesTheSessionReleasesTheGameAndLeavesForTheOutGameView()
        {
            // The engine logs an exception out of a message or handler to the standard error ("Error: ...").
            System.IO.TextWriter standardError = System.Console.Error;
            System.IO.StringWriter errors = new System.IO.StringWriter();
            System.Console.SetError(errors);
            try
            {
                foreach (bool paused in new[] { true, false })
                {
                    EngineLoop.Reset();
                    TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
                    Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
                    if (paused)
                    {
                        GamePauseScreen pauseScreen = guiService.GetGuiPanel<GamePauseScreen>();
                        pauseScreen.Show();
                        foreach (string answer in new[] { "OnButton2CB", "OnButton1CB" })
                        {
                            EngineLoop.Run(2);
                            AgeControlButton quit = pauseScreen.QuitButton.GetComponent<AgeControlButton>();
                            quit.OnActivateMethod = "OnQuitCB";
                            quit.OnActivateObject = pauseScreen.gameObject;
                            quit.Click();
                            EngineLoop.Run(2);
                            AgeControlButton button = MessagePanel.Instance.ButtonsProperties.ButtonProperties[answer == "OnButton1CB" ? 0 : 1].Button;
                            button.OnActivateMethod = answer;
                            button.OnActivateObject = MessagePanel.Instance.gameObject;
                            button.Click();
                            EngineLoop.Run(2);
                            Assert.Equal(answer == "OnButton2CB", Services.GetService<IGameService>().Game != null);
                        }
                    }
                    else
                    {
                        guiService.GetGuiPanel<GameEndedModalPanel>().SendMessage("OnQuitCB", guiService.GetGuiPanel<GameEndedModalPanel>().gameObject);
                    }

                    EngineLoop.Run(60);
                    Assert.DoesNotContain("Error:", errors.ToString());
                    Assert.Null(Services.GetService<Cyrotor.Unity.Session.ISessionService>().Session);
                    Assert.Null(Services.GetService<IGameService>().Game);
                    Assert.Empty(typeof(global::GuiPanel).Assembly.GetTypes().Where(type => typeof(Cyrotor.Unity.Gui.GuiPanel).IsAssignableFrom(type) && guiService.GetGuiPanel(type) != null && guiService.GetGuiPanel(type).IsVisible));
                    Assert.IsType<Cyrotor.Unity.View.OutGameView>(Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView);
                    Cyrotor.Unity.Audio.AudioManager audio = (Cyrotor.Unity.Audio.AudioManager)Services.GetService<Cyrotor.Unity.Audio.IAudioLayeredMusicService>();
                    Assert.Equal(new[] { "music/Menu" }, audio.EventSystem.Events.Where(soundEvent => soundEvent.IsPlaying && soundEvent.Name.StartsWith("music/")).Select(soundEvent => soundEvent.Name));
                    Assert.Equal(1f, audio.EventSystem.Events.Single(soundEvent => soundEvent.IsPlaying && soundEvent.Name == "music/Menu").GetParameter("Volume"));
                }
            }
            finally
            {
                System.Console.SetError(standardError);
                EngineLoop.Reset();
            }
        }

        /// <summary>
        /// Runs frames until the condition holds (an order posted by a click is processed), at most 200.
        /// </summary>
        private static void Run(System.Func<bool> condition)
        {
            for (int frame = 0; frame < 200 && !condition(); frame++)
            {
                EngineLoop.Update();
            }

            Assert.True(condition());
        }
    }
}
