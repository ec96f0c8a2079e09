using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Cursors, the camera, and the ambience and effects in a game started as the Player starts it. No mouse is attached: a click is
    /// handed to the cursor service as the current cursor's LateUpdate hands it on, in a frame (an exception that a
    /// listener of the cursor change throws is logged by the engine and the frame goes on), and the mouse is put over a
    /// tile on screen (the stand-in's Input.mousePosition) for the terrain to pick it.
    /// </summary>
    [Collection("Engine")]
    public class CursorTests
    {
        /// <summary>
        /// The colonization placement cursor settles a settler army where it stands (OrderColonize); the district
        /// improvement cursor queues an improvement where it is clicked (OrderQueueConstruction); a click on the new
        /// city's district gives the district cursor; a click on the army gives the army cursor, which shows the path to
        /// the highlighted tile and sends the army there on a right click (OrderGoTo).
        /// </summary>
        [Fact]
        public void PlacementCursorsSettleACityAndQueueAnImprovementTheDistrictCursorSelectsItAndTheArmyCursorMovesTheArmy()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            WorldPosition spawn = game.World.SpawnLocations[empire.Index];
            EncounterTests.DisbandStartingArmy(playerController, empire);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, spawn, "UnitDesignSettler", "UnitDesignSoldier")));
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            WorldView worldView = (WorldView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
            IWorldEntityFactoryService worldEntityFactory = worldView.CurrentWorldViewTechnique.GetService<IWorldEntityFactoryService>();
            CursorManager cursorManager = (CursorManager)Services.GetService<ICursorService>();
            Assert.IsType<WorldCursor>(cursorManager.CurrentCursor);

            ArmyAction colonization = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization");
            cursorManager.ChangeCursor(typeof(ArmyActionColonizationWorldPlacementCursor), army, colonization);
            CursorTests.PointAt(worldView, spawn);
            CursorTests.Click(cursorManager, MouseButton.Left);
            Assert.IsType<WorldCursor>(cursorManager.CurrentCursor);
            for (int frame = 0; frame < 100 && empire.GetAgency<DepartmentOfTheInterior>().Cities.Count == 0; frame++)
            {
                EngineLoop.Update();
            }

            City city = empire.GetAgency<DepartmentOfTheInterior>().Cities.Single();
            Assert.Equal(spawn, city.WorldPosition);
            Assert.Single(army.StandardUnits);

            // The district improvement cursor shows a ghost on each exploitation district; a click on one queues the
            // improvement there (OrderQueueConstruction).
            DepartmentOfIndustry industry = empire.GetAgency<DepartmentOfIndustry>();
            DepartmentOfIndustry.ConstructibleElement extension;
            Assert.True(industry.TryGetValue("DistrictImprovement1", out extension));
            cursorManager.ChangeCursor(typeof(DistrictImprovementWorldPlacementCursor), city, extension);
            global::CursorTarget ghost = worldView.GetComponentsInChildren<global::CursorTarget>(true).First(target => target.GetType() == typeof(global::CursorTarget));
            CursorTests.Click(cursorManager, MouseButton.Left, ghost);
            for (int frame = 0; frame < 100 && industry.GetConstructionQueue(city).Length == 0; frame++)
            {
                EngineLoop.Update();
            }

            Construction construction = industry.GetConstructionQueue(city).PeekAt(0);
            Assert.Same(extension, construction.ConstructibleElement);
            Assert.Contains(city.Districts, district => district.Type == DistrictType.Exploitation && district.WorldPosition == construction.WorldPosition);
            Assert.IsType<WorldCursor>(cursorManager.CurrentCursor);

            GameObject entity;
            EngineLoop.Update();
            Assert.True(worldEntityFactory.TryGetValue(city.Districts[0].GUID, out entity));
            CursorTests.Click(cursorManager, MouseButton.Left, entity.GetComponent<WorldDistrict>().CursorTarget);
            Assert.Same(city, Assert.IsType<DistrictWorldCursor>(cursorManager.CurrentCursor).City);

            Assert.True(worldEntityFactory.TryGetValue(army.GUID, out entity));
            CursorTests.Click(cursorManager, MouseButton.Left, entity.GetComponent<WorldArmy>().CursorTarget);
            Assert.Same(army, Assert.IsType<ArmyWorldCursor>(cursorManager.CurrentCursor).Army);

            WorldPosition destination = ArmyUnitTests.FindReachable(game, army, 2, 2);
            CursorTests.PointAt(worldView, destination);
            EngineLoop.Update();
            Assert.NotEmpty(worldView.GetComponentsInChildren<Transform>(true).Where(point => point.name.EndsWith("Point(Clone)") && point.gameObject.activeSelf));
            CursorTests.Click(cursorManager, MouseButton.Right);
            for (int frame = 0; frame < 100 && army.WorldPosition != destination; frame++)
            {
                EngineLoop.Update();
            }

            Assert.Equal(destination, army.WorldPosition);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The settler's colonization cursor, on an explored tile beyond the moves left in its turn, sends it there
        /// (OrderGoToAndColonize): it walks over the turns and founds the city on that tile. A tile of that city's region,
        /// where no city can be founded, is refused.
        /// </summary>
        [Fact]
        public void TheColonizationCursorSendsTheSettlerToFoundTheCityOnAFarTileAndARegionWithACityIsRefused()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            EncounterTests.DisbandStartingArmy(playerController, empire);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, game.World.SpawnLocations[empire.Index], "UnitDesignSettler", "UnitDesignSoldier")));
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
            IWorldPositionningService positions = game.GetService<IWorldPositionningService>();
            ArmyAction colonization = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization");
            // The settler, with one move left this turn, is selected (the army cursor brings it in view); its colonization
            // action's cursor opens and is clicked on an explored tile two moves away (the edge of what is explored at the
            // start), where a city can be founded.
            army.SetPropertyBaseValue(SimulationProperties.Movement, 1f);
            army.Refresh(false);
            CursorManager cursorManager = (CursorManager)Services.GetService<ICursorService>();
            WorldView worldView = (WorldView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
            GameObject entity;
            EngineLoop.Update();
            Assert.True(worldView.CurrentWorldViewTechnique.GetService<IWorldEntityFactoryService>().TryGetValue(army.GUID, out entity));
            CursorTests.Click(cursorManager, MouseButton.Left, entity.GetComponent<WorldArmy>().CursorTarget);
            cursorManager.ChangeCursor(typeof(ArmyActionColonizationWorldPlacementCursor), army, colonization);
            WorldPosition destination = ArmyUnitTests.FindReachable(game, army, 3, 3, tile => (positions.GetExplorationBits(tile) & empire.Bits) != 0 && interior.CanColonizeRegion(tile, colonization) && CursorTests.Highlights(worldView, tile));
            CursorTests.Click(cursorManager, MouseButton.Left);
            for (int turn = 0; turn < 3 && interior.Cities.Count == 0; turn++)
            {
                Assert.NotEqual(destination, army.WorldPosition);
                ArmyUnitTests.EndTurn(game);
            }

            City city = interior.Cities.Single();
            Assert.Equal(destination, city.WorldPosition);
            Assert.Equal(destination, army.WorldPosition);
            WorldPosition inRegion = ArmyUnitTests.FindReachable(game, army, 3, 4, tile => positions.GetRegion(tile) == city.Region);
            PathfindingResult result = game.GetService<IPathfindingService>().FindPath(army, army.WorldPosition, inRegion, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies, null);
            WorldPath path = new WorldPath();
            path.Build(army, result, result.CompletPathLength + 1);
            Assert.False(ArmyUnitTests.Post(playerController, new OrderGoToAndColonize(empire.Index, army.GUID, colonization.Name, path)));
            Assert.Equal(destination, army.WorldPosition);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The army cursor's right click on a village two tiles away opens the army actions, to be executed from the
        /// tile beside it; the parley picked there is held with the village once the army has walked there
        /// (OrderGoToAndExecute). A right click on a minor army beside the army attacks it: the encounter starts.
        /// </summary>
        [Fact]
        public void ARightClickOnAFarVillageExecutesThePickedActionOnArrivalAndOnAMinorArmyBesideStartsTheEncounter()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            IWorldPositionningService positions = game.GetService<IWorldPositionningService>();
            EncounterTests.DisbandStartingArmy(playerController, empire);
            Region region = game.World.Regions.First(candidate => candidate.MinorEmpire != null && candidate.MinorEmpire.GetAgency<BarbarianCouncil>().Villages.Count > 0);
            Village village = region.MinorEmpire.GetAgency<BarbarianCouncil>().Villages[0];
            IEnumerable<WorldPosition> twoTilesAway = village.WorldPosition.GetNeighbours(game.World.WorldParameters).SelectMany(tile => tile.GetNeighbours(game.World.WorldParameters)).Where(tile => positions.GetDistance(tile, village.WorldPosition) == 2);
            Assert.Contains(twoTilesAway, position => ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, position, "UnitDesignSoldier")));
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            CursorTests.ResearchParley(game, playerController, empire);

            CursorManager cursorManager = (CursorManager)Services.GetService<ICursorService>();
            WorldView worldView = (WorldView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
            IWorldEntityFactoryService worldEntityFactory = worldView.CurrentWorldViewTechnique.GetService<IWorldEntityFactoryService>();
            GameObject entity;
            Assert.True(worldEntityFactory.TryGetValue(army.GUID, out entity));
            CursorTests.Click(cursorManager, MouseButton.Left, entity.GetComponent<WorldArmy>().CursorTarget);
            Assert.True(worldEntityFactory.TryGetValue(village.PointOfInterest.GUID, out entity));
            CursorTests.PointAt(worldView, village.WorldPosition);
            CursorTests.Click(cursorManager, MouseButton.Right, entity.GetComponent<PointOfInterestCursorTarget>());
            EngineLoop.Update();
            ArmyActionModalPanel panel = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<ArmyActionModalPanel>();
            Assert.True(panel.IsVisible);
            panel.ArmyActionsTable.GetChildren().Select(child => child.GetComponent<ArmyActionSelector>()).Single(selector => selector.ArmyAction != null && selector.ArmyAction.Name == "ArmyActionParley").ActionButton.Click();
            for (int frame = 0; frame < 200 && (village.PointOfInterest.Interaction.Bits & empire.Bits) == 0; frame++)
            {
                EngineLoop.Update();
            }

            Assert.NotEqual(0, village.PointOfInterest.Interaction.Bits & empire.Bits);
            Assert.Equal(1, positions.GetDistance(army.WorldPosition, village.WorldPosition));
            Assert.False(panel.IsVisible);

            Assert.Contains(army.WorldPosition.GetNeighbours(game.World.WorldParameters), position => ArmyUnitTests.Post(playerController, new OrderSpawnArmy(region.MinorEmpire.Index, position, "UnitDesignSoldier")));
            Army minorArmy = region.MinorEmpire.GetAgency<DepartmentOfDefense>().Armies.Last();
            EngineLoop.Update();
            Assert.True(worldEntityFactory.TryGetValue(minorArmy.GUID, out entity));
            CursorTests.PointAt(worldView, minorArmy.WorldPosition);
            CursorTests.Click(cursorManager, MouseButton.Right, entity.GetComponent<WorldArmy>().CursorTarget);
            for (int frame = 0; frame < 200 && !minorArmy.IsInEncounter; frame++)
            {
                EngineLoop.Update();
            }

            Assert.True(army.IsInEncounter && minorArmy.IsInEncounter);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The army-action cursor of a parley marks the village beside the army; a click on the mark hands the parley
        /// on to the village (OrderInteractWith). The transfer action's cursor sends a unit to a marked neighbour.
        /// </summary>
        [Fact]
        public void TheArmyActionCursorsHandTheParleyOnToTheClickedVillageAndAUnitToTheClickedNeighbour()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            EncounterTests.DisbandStartingArmy(playerController, empire);
            Village village = game.World.Regions.Where(region => region.MinorEmpire != null).SelectMany(region => region.MinorEmpire.GetAgency<BarbarianCouncil>().Villages).First();
            Assert.Contains(village.WorldPosition.GetNeighbours(game.World.WorldParameters), position => ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, position, "UnitDesignSoldier", "UnitDesignSoldier")));
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            CursorTests.ResearchParley(game, playerController, empire);

            CursorManager cursorManager = (CursorManager)Services.GetService<ICursorService>();
            WorldView worldView = (WorldView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
            cursorManager.ChangeCursor(typeof(ArmyActionTargetSelectionWorldCursor), army, Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionParley"));
            global::CursorTarget mark = worldView.GetComponentsInChildren<global::CursorTarget>(true).Single(target => target.GetType() == typeof(global::CursorTarget));
            CursorTests.Click(cursorManager, MouseButton.Left, mark);
            for (int frame = 0; frame < 100 && (village.PointOfInterest.Interaction.Bits & empire.Bits) == 0; frame++)
            {
                EngineLoop.Update();
            }

            Assert.NotEqual(0, village.PointOfInterest.Interaction.Bits & empire.Bits);
            Assert.IsType<WorldCursor>(cursorManager.CurrentCursor);

            // The transfer action opens its cursor, which marks the neighbours a unit may go to; a click on a mark sends
            // the unit there as a new army (OrderTransferGarrisonToNewArmy).
            Ticket ticket;
            Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionTransferUnits").Execute(army, playerController, out ticket, null, (object)new[] { army.StandardUnits[0] });
            Assert.IsType<TransferUnitWorldPlacementCursor>(cursorManager.CurrentCursor);
            mark = worldView.GetComponentsInChildren<global::CursorTarget>(true).First(target => target.GetType() == typeof(global::CursorTarget) && target.gameObject.activeSelf);
            CursorTests.Click(cursorManager, MouseButton.Left, mark);
            DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
            for (int frame = 0; frame < 100 && defense.Armies.Count < 2; frame++)
            {
                EngineLoop.Update();
            }

            Assert.Equal(2, defense.Armies.Count);
            Assert.All(defense.Armies, each => Assert.Single(each.StandardUnits));
            EngineLoop.Reset();
        }

        /// <summary>
        /// A click on the tiles of an encounter selects its cursor target: the encounter cursor, which follows the
        /// encounter to its deployment cursor, where a selected battle unit is moved in the deployment area
        /// (OrderChangeUnitDeployment), and, once the contender is ready, to its targeting cursor, where the selected unit
        /// is aimed at a tile of the battle (OrderChangeUnitTargeting, which the server's contender keeps).
        /// </summary>
        [Fact]
        public void TheEncounterCursorFollowsTheBattleAndHandsTheDeploymentAndAimOfTheSelectedUnitOn()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            Army[] armies = EncounterTests.SpawnArmiesBeside(game, playerController);
            CursorManager cursorManager = (CursorManager)Services.GetService<ICursorService>();
            IEncounterRepositoryService encounters = game.GetService<IEncounterRepositoryService>();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderAttack(playerController.Empire.Index, armies[0].GUID, armies[1].GUID)));
            for (int frame = 0; frame < 100 && encounters.Single().EncounterState != EncounterState.Deployment; frame++)
            {
                EngineLoop.Update();
            }

            Encounter encounter = encounters.Single();
            Contender contender = encounter.Contenders.Single(match => match.Empire == playerController.Empire);
            WorldView worldView = (WorldView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
            CursorTests.PointAt(worldView, armies[0].WorldPosition);
            CursorTests.Click(cursorManager, MouseButton.Left);
            Assert.Same(encounter, Assert.IsType<EncounterDeploymentWorldCursor>(cursorManager.CurrentCursor).Encounter);

            // The deployment cursor: a click selects the human's battle unit, a right click on a free tile of the
            // deployment area moves it there (OrderChangeUnitDeployment).
            WorldBattleUnit[] units = ((EncounterWorldCursor)cursorManager.CurrentCursor).WorldEncounter.WorldContenders.SelectMany(match => match.WorldBattleUnits).ToArray();
            WorldBattleUnit mine = units.First(unit => armies[0].StandardUnits.Contains(unit.Unit));
            UnitDeployment deployment = System.Array.Find(contender.Deployment.UnitDeployment, unit => unit.UnitGUID == mine.Unit.GUID);
            WorldPosition free = contender.Deployment.DeploymentArea.GetWorldPositions(game.World.WorldParameters).First(position => !contender.Deployment.UnitDeployment.Any(unit => unit.WorldPosition == position));
            CursorTests.Click(cursorManager, MouseButton.Left, mine.CursorTarget);
            CursorTests.PointAt(worldView, free);
            CursorTests.Click(cursorManager, MouseButton.Right);
            for (int frame = 0; frame < 10 && deployment.WorldPosition != free; frame++)
            {
                EngineLoop.Update();
            }

            Assert.Equal(free, deployment.WorldPosition);

            bool targeting = false;
            encounter.TargetingPhaseStart += (sender, e) => targeting = true;
            playerController.PostOrder(new OrderReadyForBattle(encounter.GUID, contender.GUID));
            for (int frame = 0; frame < 1000 && !targeting; frame++)
            {
                EngineLoop.Update();
            }

            EngineLoop.Update();
            Assert.IsType<EncounterTargetingPhaseWorldCursor>(cursorManager.CurrentCursor);
            WorldPosition enemy = units.Single(unit => !armies[0].StandardUnits.Contains(unit.Unit)).WorldPosition;
            CursorTests.Click(cursorManager, MouseButton.Left, mine.CursorTarget);
            CursorTests.PointAt(worldView, enemy);
            CursorTests.Click(cursorManager, MouseButton.Right);
            BattleContender battleContender = game.GetService<IBattleEncounterRepositoryService>().Single().BattleContenders.Single(match => match.GUID == contender.GUID);
            for (int frame = 0; frame < 10 && battleContender.GetTargetingIntentionByUnit(mine.Unit.GUID) == null; frame++)
            {
                EngineLoop.Update();
            }

            Assert.Equal(enemy, battleContender.GetTargetingIntentionByUnit(mine.Unit.GUID).TargetPosition);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The view service centres the camera on a city (with the city's district cursor), on an army on the other
        /// empire's spawn, out of view (selecting its cursor target: the army cursor), and on a position (the world cursor
        /// on the cursor target that stands there: the city's district); each is then in the camera's view. Focused without
        /// centring, a tile at the right edge of the view is brought in from the edge.
        /// </summary>
        [Fact]
        public void SelectAndCenterFocusesTheCameraOnACityOnAFarArmyAndOnAPositionAndSelectsTheirCursors()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            City city = EmpireCityTests.FoundCity(game, playerController);
            global::Empire empire = (global::Empire)playerController.Empire;
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, game.World.SpawnLocations[1], "UnitDesignSoldier")));
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            global::IViewService viewService = Services.GetService<global::IViewService>();
            ICursorService cursorService = Services.GetService<ICursorService>();
            WorldView worldView = (WorldView)viewService.CurrentView;
            IGlobalPositionningService positionning = worldView.CurrentWorldViewTechnique.GetService<IGlobalPositionningService>();
            Camera camera = worldView.CameraController.Camera;

            CursorTests.InAFrame(() => viewService.SelectAndCenter(city, false));
            Assert.Same(city, Assert.IsType<DistrictWorldCursor>(cursorService.CurrentCursor).City);
            CursorTests.AssertInView(camera, positionning.Get3DPosition(city.WorldPosition));

            CursorTests.InAFrame(() => viewService.SelectAndCenter(army, false));
            Assert.Same(army, Assert.IsType<ArmyWorldCursor>(cursorService.CurrentCursor).Army);
            CursorTests.AssertInView(camera, positionning.Get3DPosition(army.WorldPosition));

            CursorTests.InAFrame(() => viewService.SelectAndCenter(city.WorldPosition));
            Assert.Equal(city.WorldPosition, ((IWorldPositionable)Assert.IsType<WorldCursor>(cursorService.CurrentCursor).CursorTarget).WorldPosition);
            CursorTests.AssertInView(camera, positionning.Get3DPosition(city.WorldPosition));

            WorldParameters parameters = game.World.WorldParameters;
            ((IWorldViewCameraController)worldView.CameraController).FocusCameraAt(new WorldPosition(parameters.Rows / 2, parameters.Columns / 4), true, false);
            EngineLoop.Run(2);
            WorldPosition edge = Enumerable.Range(0, parameters.Rows * parameters.Columns).Select(tile => new WorldPosition(tile / parameters.Columns, tile % parameters.Columns)).First(position =>
            {
                Vector3 viewport = camera.WorldToViewportPoint(positionning.Get3DPosition(position));
                return viewport.z > 0.05f && viewport.x > 0.95f && viewport.x < 1f && viewport.y > 0.1f && viewport.y < 0.9f;
            });
            ((IWorldViewCameraController)worldView.CameraController).FocusCameraAt(edge);
            EngineLoop.Run(30);
            Assert.InRange(camera.WorldToViewportPoint(positionning.Get3DPosition(edge)).x, 0.05f, 0.95f);
            EngineLoop.Reset();
        }

        /// <summary>
        /// With the mouse over a city on screen, the terrain of the patches in view picks the city's tile under
        /// it: the world cursor highlights that tile and shows the tooltip of the district that stands there.
        /// </summary>
        [Fact]
        public void TheMouseOverACityHighlightsItsTileAndShowsItsDistrictTooltip()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            City city = EmpireCityTests.FoundCity(game, game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController);
            WorldView worldView = (WorldView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
            ((IWorldViewCameraController)worldView.CameraController).FocusCameraAt(city.WorldPosition, true, false);
            EngineLoop.Run(30);
            CursorTests.PointAt(worldView, city.WorldPosition);
            EngineLoop.Update();
            Assert.Equal(city.WorldPosition, WorldCursor.HighlightedWorldPosition);
            global::GuiTooltipManager tooltips = (global::GuiTooltipManager)Services.GetService<Cyrotor.Unity.Gui.IGuiTooltipService>();
            List<KeyValuePair<string, string[]>> shown = CursorTests.ShownSections(tooltips);
            Assert.Equal(new[] { "PanelFeatureTitle", "PanelFeatureTerrainTitle", "PanelFeatureEffects_WorldPosition" }, shown.Select(section => section.Key));
            Assert.Equal(new[] { "Center" }, shown[0].Value);
            EngineLoop.Reset();
        }

        /// <summary>
        /// With the mouse over an army on screen, then over a bare tile beside it (the world cursor), over a row of the
        /// research screen and over a unit queued in the city panel (the GUI's tooltip manager), each tooltip shows the
        /// sections that Gui/Tooltips.xml gives its class, with their texts localized.
        /// </summary>
        [Fact]
        public void HoveringAnArmyABareTileAResearchRowAndAQueuedUnitShowsTheirTooltipsSections()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            City city = EmpireCityTests.FoundCity(game, playerController);
            for (int frame = 0; frame < 100 && !(Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView is WorldView); frame++)
            {
                EngineLoop.Update();
            }

            IWorldPositionningService positionning = game.GetService<IWorldPositionningService>();
            List<WorldPosition> taken = city.Districts.Select(district => district.WorldPosition).Concat(game.World.Regions.SelectMany(region => region.PointOfInterests).Select(pointOfInterest => pointOfInterest.WorldPosition)).ToList();
            WorldPosition[] around = city.Districts.SelectMany(district => district.WorldPosition.GetNeighbours(game.World.WorldParameters)).Distinct().Where(position => !taken.Contains(position) && positionning.GetRiverId(position) < 0 && positionning.GetAnomalyType(position) == 0).ToArray();
            Assert.Contains(around, position => ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, position, "UnitDesignSoldier", "UnitDesignSoldier")));
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            WorldView worldView = (WorldView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView;
            ((IWorldViewCameraController)worldView.CameraController).FocusCameraAt(army.WorldPosition, true, false);
            EngineLoop.Run(30);
            global::GuiTooltipManager tooltips = (global::GuiTooltipManager)Services.GetService<Cyrotor.Unity.Gui.IGuiTooltipService>();

            CursorTests.PointAt(worldView, army.WorldPosition);
            EngineLoop.Update();
            List<KeyValuePair<string, string[]>> shown = CursorTests.ShownSections(tooltips);
            Assert.Equal(new[] { "PanelFeatureTitle", "PanelFeatureArmyContent", "PanelFeatureAttributes" }, shown.Select(section => section.Key));
            Assert.Equal(new[] { army.LocalizedName }, shown[0].Value);
            Assert.Equal(new[] { "Your army", "2 units" }, shown[1].Value);
            Assert.Equal("Movement", shown[2].Value[0]);
            Assert.Matches(@"^\d+/\d+$", shown[2].Value[1]);

            CursorTests.PointAt(worldView, around.First(position => position != army.WorldPosition));
            EngineLoop.Update();
            shown = CursorTests.ShownSections(tooltips);
            Assert.Equal(new[] { "PanelFeatureTerrainTitle", "PanelFeatureEffects_WorldPosition", "PanelFeatureMovementCost" }, shown.Select(section => section.Key));
            Assert.Contains(shown[0].Value.Single(), new[] { "Ocean", "Prairie", "Forest", "Mountain", "Ridge", "Wasteland" });
            Assert.Contains(shown[1].Value[0], new[] { "Effects", "No effects" });
            Assert.NotEmpty(shown[2].Value.Single());

            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            Services.GetService<global::IViewService>().SelectAndCenter(city, true);
            EngineLoop.Run(5);
            MetaPanelCity panel = guiService.GetGuiPanel<MetaPanelCity>();
            AgeControlButton option = panel.GetComponentsInChildren<CityOptionsPanel>(true).Single().OptionsTable.GetComponentsInChildren<AgeControlButton>(false).Single(button => button.OnActivateDataObject is UnitDesign && ((UnitDesign)button.OnActivateDataObject).Name == "UnitDesignSettler");
            UnitDesign settler = (UnitDesign)option.OnActivateDataObject;
            option.Click();
            for (int frame = 0; frame < 200 && !panel.GetComponentsInChildren<QueueGuiItem>(false).Any(); frame++)
            {
                EngineLoop.Update();
            }

            QueueGuiItem item = panel.GetComponentsInChildren<QueueGuiItem>(false).Single();
            item.CancelButton.MouseEnter(Vector2.zero);
            EngineLoop.Run(2);
            shown = CursorTests.ShownSections(tooltips);
            Assert.Equal(new[] { "PanelFeatureTitle", "PanelFeatureCapacities", "PanelFeatureEquipment", "PanelFeatureBattleAction", "PanelFeatureCost" }, shown.Select(section => section.Key));
            Assert.Equal(new[] { AgeLocalizer.Instance.LocalizeString(settler.Title) }, shown[0].Value);
            Assert.Equal(new[] { "Colonize" }, shown[1].Value);
            Assert.Empty(shown[2].Value);
            Assert.Equal(new[] { "No battle action" }, shown[3].Value);
            Assert.Contains("30", shown[4].Value.Single());
            item.CancelButton.MouseLeave(Vector2.zero);

            guiService.Show(typeof(GameResearchScreen), new object[0]);
            EngineLoop.Run(3);
            TechnologyFrame row = guiService.GetGuiPanel<GameResearchScreen>().TechnologiesTable.GetComponentsInChildren<TechnologyFrame>(false).First();
            row.SelectionToggle.MouseEnter(Vector2.zero);
            EngineLoop.Run(2);
            shown = CursorTests.ShownSections(tooltips);
            Assert.Equal(new[] { "PanelFeatureTitle", "PanelFeatureTechnology" }, shown.Select(section => section.Key));
            Assert.Equal(row.TechnologyTitle.TextLines, shown[0].Value);
            Assert.Equal("Research cost", shown[1].Value[0]);
            Assert.NotEmpty(shown[1].Value[1]);
            row.SelectionToggle.MouseLeave(Vector2.zero);
            EngineLoop.Run(1);
            Assert.Empty(CursorTests.ShownSections(tooltips));
            EngineLoop.Reset();
        }

        /// <summary>
        /// Each other tooltip class shows its sections, localized, for the content and context that the code that sets
        /// the class gives it (a section that reads its context wrongly throws as the tooltip shows).
        /// </summary>
        [Fact]
        public void EachTooltipClassShowsItsSectionsForTheContentItsCallerGives()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::Empire empire = (global::Empire)game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            Village village = game.World.Regions.Where(region => region.MinorEmpire != null).SelectMany(region => region.MinorEmpire.GetAgency<BarbarianCouncil>().Villages).First();
            ArmyAction action = Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization");
            TechnologyDefinition technology = Databases.GetDatabase<TechnologyDefinition>(false).GetValues().First();
            Cyrotor.Endless.Fantasy.BoosterDefinition booster = Databases.GetDatabase<Cyrotor.Endless.Fantasy.BoosterDefinition>(false).GetValues().First();
            ItemDefinition item = Databases.GetDatabase<ItemDefinition>(false).GetValues().First();
            UnitBodyDefinition body = Databases.GetDatabase<UnitBodyDefinition>(false).GetValue("UnitBodySettler");
            ResourceDefinition resource = Databases.GetDatabase<ResourceDefinition>(false).GetValues().First();
            object[][] tooltips =
            {
                new object[] { "ArmyAction", action.Name.ToString(), new ConstructibleTooltipData(empire, army, action) },
                new object[] { "PointOfInterest", village.PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName.ToString(), village.PointOfInterest },
                new object[] { "PointOfInterest.Garrison", village.PointOfInterest.PointOfInterestDefinition.PointOfInterestTemplateName.ToString(), village },
                new object[] { "FIDS", "none", new SimulationPropertyTooltipData(SimulationProperties.NetEmpireMoney, string.Format("{0},{1},{2},!{3}", SimulationProperties.NetCityMoney, SimulationProperties.EmpireMoney, SimulationProperties.NetEmpireMoney, SimulationProperties.EmpireMoneyUpkeep), empire) },
                new object[] { "Simple", "%InefficientWorkerDescription", null },
                new object[] { "Descriptor", string.Empty, empire },
                new object[] { "LuxuryResource", resource.Name.ToString(), new ResourceTooltipData(resource, empire) { Constructible = booster } },
                new object[] { "TechnologyConstructible", technology.Name.ToString(), new ConstructibleTooltipData(empire, null, technology) },
                new object[] { "Booster", booster.Name.ToString(), booster },
                new object[] { "ItemDefinition", item.Name.ToString(), new ConstructibleTooltipData(empire, empire, item) },
                new object[] { "UnitBody", body.Name.ToString(), body },
                new object[] { "UnitBattlefield", string.Empty, army.StandardUnits[0] },
                new object[] { "UnitBattlefieldDeployment", string.Empty, army.StandardUnits[0] },
            };
            global::GuiTooltipManager manager = (global::GuiTooltipManager)Services.GetService<Cyrotor.Unity.Gui.IGuiTooltipService>();
            Dictionary<string, List<KeyValuePair<string, string[]>>> shown = new Dictionary<string, List<KeyValuePair<string, string[]>>>();
            foreach (object[] tooltip in tooltips)
            {
                manager.ShowTooltip((string)tooltip[0], (string)tooltip[1], tooltip[2], manager.GetCursorTooltipAnchor(), manager.GetCursorTooltipAnchorMode(), 0f, false);
                EngineLoop.Run(2);
                shown[(string)tooltip[0]] = CursorTests.ShownSections(manager);
                Assert.NotEmpty(shown[(string)tooltip[0]]);
            }

            // A property's value and the modifiers that make it (none with no city); an item without abilities: its title and
            // cost; a body's abilities.
            Assert.Equal(new[] { empire.GetPropertyValue(SimulationProperties.NetEmpireMoney).ToString("#####0.#") + " ", "No effects" }, shown["FIDS"].Single().Value);
            Assert.Equal(new[] { "PanelFeatureTitle", "PanelFeatureCost" }, shown["ItemDefinition"].Select(section => section.Key));
            Assert.Equal(new[] { "Colonize" }, shown["UnitBody"].Single(section => section.Key == "PanelFeatureCapacities").Value);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The winter's coming turns the ambience to its winter state (the technique's effect service: AudioVideoTests).
        /// </summary>
        [Fact]
        public void TheWinterChangesTheAmbience()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            WorldViewTechnique technique = ((WorldView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView).CurrentWorldViewTechnique;
            WorldGlobalAmbienceController ambience = technique.GetComponentInChildren<WorldGlobalAmbienceController>();
            Assert.Equal(0, ambience.MaterialIndex);
            ISeasonService seasonService = game.GetService<ISeasonService>();
            while (seasonService.GetCurrentSeason().SeasonDefinition.SeasonName != "Winter")
            {
                ArmyUnitTests.EndTurn(game);
            }

            Assert.Equal(3, ambience.MaterialIndex);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The sections that the tooltip manager shows (its features shown and in view), each with the lines of its
        /// labels in view that show a text, and checks that none shows a localization key or a placeholder title.
        /// </summary>
        internal static List<KeyValuePair<string, string[]>> ShownSections(global::GuiTooltipManager tooltips)
        {
            List<KeyValuePair<string, string[]>> sections = new List<KeyValuePair<string, string[]>>();
            foreach (Cyrotor.Unity.Gui.GuiPanelFeature feature in tooltips.GetComponentsInChildren<Cyrotor.Unity.Gui.GuiPanelFeature>(true).Where(feature => feature.IsVisible && feature.AgeTransform.Visible))
            {
                string[] texts = feature.GetComponentsInChildren<AgePrimitiveLabel>(false).Where(label => label.AgeTransform.Visible).Select(label => string.Join("\n", label.TextLines)).Where(text => text.Length > 0).ToArray();
                Assert.DoesNotContain(texts, text => text.Contains("%") || text.Contains("(TEMP)"));
                sections.Add(new KeyValuePair<string, string[]>(feature.GetType().Name, texts));
            }

            return sections;
        }

        /// <summary>
        /// Runs frames while the camera moves, then checks that the point is in front of it and inside its viewport.
        /// </summary>
        private static void AssertInView(Camera camera, Vector3 point)
        {
            for (int frame = 0; frame < 120; frame++)
            {
                EngineLoop.Update();
            }

            Vector3 viewport = camera.WorldToViewportPoint(point);
            Assert.True(viewport.z > 0f && viewport.x > 0f && viewport.x < 1f && viewport.y > 0f && viewport.y < 1f, viewport.x + " " + viewport.y + " " + viewport.z);
        }

        /// <summary>
        /// A click of the button over the targets, in the next frame.
        /// </summary>
        private static void Click(CursorManager cursorManager, MouseButton mouseButton, params Cyrotor.Unity.View.CursorTarget[] cursorTargets)
        {
            CursorTests.InAFrame(() => cursorManager.Click(mouseButton, cursorTargets));
        }

        /// <summary>
        /// Puts the mouse over the tile on screen and runs the frame in which the terrain picks it; the camera
        /// highlights it at the start of the next frame.
        /// </summary>
        private static void PointAt(WorldView worldView, WorldPosition position)
        {
            Vector3 tile = worldView.CurrentWorldViewTechnique.GetService<IGlobalPositionningService>().Get3DPosition(position);
            Input.mousePosition = worldView.CameraController.Camera.WorldToScreenPoint(tile);
            EngineLoop.Update();
        }

        /// <summary>
        /// The parley's technology, queued and paid, is researched at the turn's end.
        /// </summary>
        private static void ResearchParley(global::Game game, PlayerController playerController, global::Empire empire)
        {
            DepartmentOfScience.ConstructibleElement technology;
            Assert.True(DepartmentOfScience.TryGetTechnology("TechnologyDefinitionMapActionParley", out technology));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueResearch(empire.Index, technology)));
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireResearch, 20f);
            ArmyUnitTests.EndTurn(game);
        }

        /// <summary>
        /// True when the mouse put over the tile highlights it (no higher ground before it hides it from the camera).
        /// </summary>
        private static bool Highlights(WorldView worldView, WorldPosition position)
        {
            CursorTests.PointAt(worldView, position);
            EngineLoop.Update();
            return WorldCursor.HighlightedWorldPosition == position;
        }

        /// <summary>
        /// Runs the action in the next frame, as the engine runs an input handler (the GUI's too).
        /// </summary>
        private static void InAFrame(System.Action action)
        {
            ((MonoBehaviour)Services.GetService<ICursorService>()).StartCoroutine(CursorTests.Run(action));
            EngineLoop.Update();
        }

        private static IEnumerator Run(System.Action action)
        {
            yield return null;
            action();
        }
    }
}
