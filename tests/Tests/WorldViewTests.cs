extern alias generator;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Mivetro.Geometry;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class WorldViewTests
    {
        private const string Configuration = "<WorldGeneratorConfiguration><OutputDirectory>{0}</OutputDirectory><OutputPath>{1}</OutputPath>"
            + "<Properties><Width>20</Width><Height>16</Height><Seed>7</Seed></Properties>"
            + "<Empires><Empire Name=\"FactionA\" /><Empire Name=\"FactionB\" /></Empires><PointOfInterestTemplates /></WorldGeneratorConfiguration>";

        private static readonly float Apothem = (float)Math.Cos(Math.PI / 6.0);

        [Fact]
        public void TheWorldGeometryGivesTheGroundHeightOfEachTileAcrossTheWrap()
        {
            WorldMeshes meshes;
            WorldData data;
            WorldViewTests.ReadGeneratedGeometry(out meshes, out data);

            // 20x16 tiles in patches of 10x10: 2x2 patches, one terrain mesh each.
            Assert.Equal(2, meshes.PatchCountX);
            Assert.Equal(2, meshes.PatchCountY);
            Assert.Equal(4, meshes.MeshList.Count(mesh => mesh.MeshType == WorldMeshes.EncodingValues.MeshTypeTerrain));

            // Tile (0, 0) is ocean on the world's edge (relief -1, 0.3 a level): water, not ground.
            float height = 0f;
            int pickMask = 0;
            Assert.True(data.VerticalPick(meshes, WorldViewTests.Centre(0, 0), ref height));
            Assert.Equal(-0.3f, height, 3);
            Assert.False(data.VerticalPick(meshes, WorldViewTests.Centre(0, 0), WorldMeshes.EncodingValues.PickMaskGround, false, ref height, ref pickMask));

            for (int row = 1; row < 15; row++)
            {
                for (int column = 1; column < 19; column++)
                {
                    float centre = 0f;
                    float inside = 0f;
                    float west = 0f;
                    Vector2 point = WorldViewTests.Centre(row, column);
                    Assert.True(data.VerticalPick(meshes, point, ref centre));
                    Assert.True(data.VerticalPick(meshes, point + new Vector2(0.4f, -0.3f), ref inside));
                    Assert.True(data.VerticalPick(meshes, point - new Vector2(data.CyclicMapSize.X, 0f), ref west));
                    Assert.Equal(centre, inside, 3);
                    Assert.Equal(centre, west, 3);
                    Assert.Contains((int)Math.Round(centre / 0.3f), new[] { 0, 1, 3 });
                }
            }
        }

        /// <summary>
        /// A new game started as the Player does reaches the world view: the client's first turn switches to it, it
        /// loads its Default technique, makes a column of patches for each 10 hexes across the world (each patch
        /// 10x10 hexes), and draws a first frame (Ready); no reload fails and sends the runtime back out of the game.
        /// </summary>
        [Fact]
        public void ANewGameReachesTheWorldViewWithItsDefaultTechniqueAndPatches()
        {
            UnityEngine.EngineLoop.Reset();
            List<string> logged = new List<string>();
            Cyrotor.Diagnostics.MessageLoggedEventHandler log = (message) => logged.Add(message.Message);
            Cyrotor.Diagnostics.Diagnostics.MessageLogged += log;
            TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            for (int frame = 0; frame < 10; frame++)
            {
                UnityEngine.EngineLoop.Update();
            }

            Cyrotor.Diagnostics.Diagnostics.MessageLogged -= log;
            WorldView worldView = Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView as WorldView;
            Assert.NotNull(worldView);
            Assert.True(worldView.CurrentWorldViewTechniqueName == "Default");
            WorldController worldController = worldView.CurrentWorldViewTechnique.WorldController;
            Assert.Equal((worldController.WorldMapWidth + 9) / 10, worldController.WorldColumns.Length);
            foreach (WorldColumn worldColumn in worldController.WorldColumns)
            {
                Assert.Equal((worldController.WorldMapHeight + 9) / 10, worldColumn.WorldPatches.Length);
                Assert.All(worldColumn.WorldPatches, worldPatch => Assert.NotNull(worldPatch));
            }

            Assert.Contains(logged, line => line.Contains("Render view technique initialization and loading complete."));
            int shown = logged.IndexOf("[View] WorldView is the current view.");
            Assert.True(shown >= 0);
            Assert.DoesNotContain(logged.Skip(shown), line => line.Contains("RuntimeState_OutGame"));
            UnityEngine.EngineLoop.Reset();
        }

        /// <summary>
        /// Reloading the world view's technique in a started game releases it (Releasing, then Released) and loads a new
        /// one (Loaded, then Ready at its first frame); the patches are made again with their renderers, and those in view
        /// generate their content again.
        /// </summary>
        [Fact]
        public void ReloadingTheTechniqueReleasesItAndLoadsANewOneWithNewPatches()
        {
            UnityEngine.EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            WorldView worldView = Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView as WorldView;
            WorldViewTechnique technique = worldView.CurrentWorldViewTechnique;
            WorldPatch patch = technique.WorldController.WorldColumns[0].WorldPatches[0];
            List<WorldViewTechniqueChangeAction> actions = new List<WorldViewTechniqueChangeAction>();
            worldView.WorldViewTechniqueChange += (sender, e) => actions.Add(e.Action);
            worldView.ReloadWorldViewTechnique("Default");
            for (int frame = 0; frame < 100 && !actions.Contains(WorldViewTechniqueChangeAction.Ready); frame++)
            {
                UnityEngine.EngineLoop.Update();
            }

            Assert.Equal(new[] { WorldViewTechniqueChangeAction.Releasing, WorldViewTechniqueChangeAction.Released, WorldViewTechniqueChangeAction.Loaded, WorldViewTechniqueChangeAction.Ready }, actions);
            Assert.True(technique == null && patch == null);
            WorldPatch[] patches = worldView.CurrentWorldViewTechnique.WorldController.WorldColumns.SelectMany(column => column.WorldPatches).ToArray();
            Assert.All(patches, each => Assert.Equal(8, WorldViewTests.Renderers(each).Count));
            WorldViewTests.LookAt(worldView, game.World.SpawnLocations[0]);
            Assert.Contains(patches, each => each.LastFrameVisibility && !WorldViewTests.Renderers(each)[0].IsDirty);
            UnityEngine.EngineLoop.Reset();
        }

        /// <summary>
        /// The visibility renderer of a reloaded technique: a battle zone and a FIDS hex added after it is ignited but
        /// before it loads are shown once it has loaded: the patch's visibility handlers run and the FIDS layer fades in.
        /// </summary>
        [Fact]
        public void AReloadedTechniquesVisibilityRendererShowsTheBattleZoneAndFidsHexesAddedBeforeItLoaded()
        {
            UnityEngine.EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            WorldView worldView = Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView as WorldView;
            WorldPosition position = new WorldPosition(1, 1);
            int notified = 0;
            List<WorldViewTechniqueChangeAction> actions = new List<WorldViewTechniqueChangeAction>();
            worldView.WorldViewTechniqueChange += (sender, e) =>
            {
                actions.Add(e.Action);
                if (e.Action == WorldViewTechniqueChangeAction.Loaded)
                {
                    e.WorldViewTechnique.GetService<IVisibilityRendererService>().RegisterPatchVisibilityChangedEventHandler(position, () => notified++);
                }
            };
            Cyrotor.Diagnostics.MessageLoggedEventHandler add = (message) =>
            {
                if (message.Message.Contains("Loading the render view technique..."))
                {
                    worldView.CurrentWorldViewTechnique.GetService<IVisibilityRendererService>().AddBattleZoneHex(position);
                    worldView.CurrentWorldViewTechnique.GetService<IVisibilityRendererService>().AddFidsEnhanceVisibilityHex(position);
                }
            };
            Cyrotor.Diagnostics.Diagnostics.MessageLogged += add;
            worldView.ReloadWorldViewTechnique("Default");
            UnityEngine.EngineLoop.Run(30);
            Cyrotor.Diagnostics.Diagnostics.MessageLogged -= add;
            Assert.Contains(WorldViewTechniqueChangeAction.Ready, actions);
            Assert.True(notified > 0);
            Assert.NotEqual(0u, worldView.CurrentWorldViewTechnique.GetService<IVisibilityRendererService>().GetLayerMaskWithCurrentPlayerView() & 0x04000000u);
            UnityEngine.EngineLoop.Reset();
        }

        /// <summary>
        /// Fog of war: an empire sees the tiles within the vision range of its armies and of its city's districts; when
        /// its army moves (OrderGoTo) its view follows it, and the tiles left behind stay explored but are no longer seen.
        /// </summary>
        [Fact]
        public void AnEmpireSeesAroundItsArmiesAndCitiesAndItsViewFollowsAMovingArmy()
        {
            UnityEngine.EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            IVisibilityService visibility = game.GetService<IVisibilityService>();
            WorldParameters parameters = game.World.WorldParameters;
            WorldPosition spawn = game.World.SpawnLocations[empire.Index];
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            UnityEngine.EngineLoop.Update();
            Assert.Equal(2, army.LineOfSightVisionRange);
            Assert.All(WorldPosition.GetTilesInRange(spawn, 2, parameters), position => Assert.True(visibility.IsWorldPositionVisibleFor(position, empire)));
            Assert.False(visibility.IsWorldPositionVisibleFor(ArmyUnitTests.FindReachable(game, army, 4, 4), empire));

            WorldPosition destination = ArmyUnitTests.FindReachable(game, army, 4, 4);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderGoTo(empire.Index, army.GUID, destination)));
            UnityEngine.EngineLoop.Update();
            Assert.Equal(destination, army.WorldPosition);
            Assert.All(WorldPosition.GetTilesInRange(destination, 2, parameters), position => Assert.True(visibility.IsWorldPositionVisibleFor(position, empire)));
            Assert.False(visibility.IsWorldPositionVisibleFor(spawn, empire));
            Assert.True(visibility.IsWorldPositionExploredFor(spawn, empire));

            Assert.True(ArmyUnitTests.Post(playerController, new OrderGoTo(empire.Index, army.GUID, spawn)));
            ArmyUnitTests.EndTurn(game);
            City city = EmpireCityTests.FoundCity(game, playerController);
            UnityEngine.EngineLoop.Update();
            Assert.Equal(3, city.Districts[0].LineOfSightVisionRange);
            Assert.All(WorldPosition.GetTilesInRange(city.WorldPosition, 3, parameters), position => Assert.True(visibility.IsWorldPositionVisibleFor(position, empire)));
            UnityEngine.EngineLoop.Reset();
        }

        /// <summary>
        /// Labels and entities: in a started game the world view makes a world entity, placed on its tile, for a new
        /// city's centre district, an army and a village; with the camera on them, the city, army and village label layer
        /// panels bind a label to each and place it over its entity's anchor on the screen.
        /// </summary>
        [Fact]
        public void EachCityArmyAndVillageInViewGetsItsEntityOnTheMapAndItsLabel()
        {
            UnityEngine.EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            City city = EmpireCityTests.FoundCity(game, playerController);
            Village village = game.World.Regions.Where(region => region.MinorEmpire != null).SelectMany(region => region.MinorEmpire.GetAgency<BarbarianCouncil>().Villages).First();
            Assert.Contains(WorldPosition.GetTilesInRange(village.WorldPosition, 1, game.World.WorldParameters), position => ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, position, "UnitDesignSoldier")));
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Single();
            WorldView worldView = Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView as WorldView;
            Cyrotor.Unity.Gui.IGuiService gui = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();

            WorldViewTests.LookAt(worldView, city.WorldPosition);
            CityLabel cityLabel = gui.GetGuiPanel<CityLabelLayerPanel>().LabelsTable.GetComponentsInChildren<CityLabel>().Single(label => label.City == city);
            UnityEngine.Vector3 anchor = WorldViewTests.Anchor(worldView, city.Districts[0], city.WorldPosition);
            Assert.Equal(anchor.x - cityLabel.LeftOffset, cityLabel.AgeTransform.X, 3);
            Assert.Equal(UnityEngine.Screen.height - anchor.y - cityLabel.Height, cityLabel.AgeTransform.Y, 3);

            WorldViewTests.LookAt(worldView, village.WorldPosition);
            ArmyLabel armyLabel = gui.GetGuiPanel<ArmyLabelLayerPanel>().LabelsTable.GetComponentsInChildren<ArmyLabel>().Single(label => label.Army == army);
            anchor = WorldViewTests.Anchor(worldView, army, army.WorldPosition);
            Assert.Equal(anchor.x - armyLabel.Width * 0.5f, armyLabel.AgeTransform.X, 3);
            anchor = WorldViewTests.Anchor(worldView, village.PointOfInterest, village.WorldPosition);
            VillageLabel villageLabel = gui.GetGuiPanel<VillageLabelLayerPanel>().LabelsTable.GetComponentsInChildren<VillageLabel>().Single(label => label.Village == village);
            Assert.Equal(anchor.x - villageLabel.LeftOffset, villageLabel.AgeTransform.X, 3);
            UnityEngine.EngineLoop.Reset();
        }

        /// <summary>
        /// Each patch of the world view gets the patch renderers that the Default technique names. Each frame
        /// the world renderer culls the patches against the camera and asks the visibility renderer for each patch's
        /// exploration: the renderers of an explored patch in view generate their content (a new city's separations by
        /// the cityscape renderer), those of an unexplored patch stay hidden and ungenerated, and a patch out of view is
        /// not updated until it comes back into view.
        /// </summary>
        [Fact]
        public void ThePatchesInViewGenerateTheContentOfTheirRenderersAndAPatchOutOfViewIsNotUpdated()
        {
            UnityEngine.EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            City city = EmpireCityTests.FoundCity(game, playerController);
            WorldView worldView = Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView as WorldView;
            WorldViewTests.LookAt(worldView, city.WorldPosition);
            IVisibilityService visibility = game.GetService<IVisibilityService>();
            WorldPatch cityPatch = null;
            foreach (WorldPatch patch in worldView.CurrentWorldViewTechnique.WorldController.WorldColumns.SelectMany(column => column.WorldPatches))
            {
                List<PatchRenderer> renderers = WorldViewTests.Renderers(patch);
                Assert.Equal(new[] { "DefaultTerrainPatchRenderer", "HxRegionPatchRenderer", "HxCliffPatchRenderer", "HxVegetationPatchRenderer", "DefaultAnomalyPatchRenderer", "DefaultCityscapePatchRenderer", "FidsPatchRenderer", "DefaultWorldViewStatisticsPatchRenderer" }, renderers.Select(renderer => renderer.GetType().Name));
                bool explored = Enumerable.Range(patch.RowIndex * 10, 10).Any(row => Enumerable.Range(patch.ColumnIndex * 10, 10).Any(column => row < game.World.WorldParameters.Rows && column < game.World.WorldParameters.Columns && visibility.IsWorldPositionExploredFor(new WorldPosition(row, column), (global::Empire)playerController.Empire)));
                Assert.True(patch.LastFrameVisibility);
                Assert.Equal(explored, !renderers[5].IsDirty);
                cityPatch = (patch.RowIndex == city.WorldPosition.Row / 10 && patch.ColumnIndex == city.WorldPosition.Column / 10) ? patch : cityPatch;
            }

            Assert.NotEmpty(cityPatch.RootedTransform.GetComponentsInChildren<UnityEngine.Transform>(true).Where(child => child.name == "DistrictSeparation"));

            // The camera turned to the sky: no patch is in view, and an invalidated patch is not regenerated until it is.
            ((UnityEngine.Behaviour)worldView.CameraController).enabled = false;
            worldView.CameraController.Camera.transform.rotation = UnityEngine.Quaternion.Euler(-90f, 0f, 0f);
            UnityEngine.EngineLoop.Update();
            cityPatch.Invalidate(uint.MaxValue);
            UnityEngine.EngineLoop.Update();
            Assert.False(cityPatch.LastFrameVisibility);
            Assert.True(WorldViewTests.Renderers(cityPatch)[5].IsDirty);
            ((UnityEngine.Behaviour)worldView.CameraController).enabled = true;
            WorldViewTests.LookAt(worldView, city.WorldPosition);
            Assert.False(WorldViewTests.Renderers(cityPatch)[5].IsDirty);
            UnityEngine.EngineLoop.Reset();
        }

        /// <summary>
        /// The renderers of the patch of a new city generate its content from the generated world: the region renderer
        /// its region lines (a primitive of the geometry's line meshes) and a region's name (letters), the cliff renderer
        /// the pieces along the mountains' cliffs, the vegetation renderer a decoration on the tiles, the cityscape
        /// renderer the city's walls, and, with the resource markers shown everywhere (an option), the resource renderer
        /// the markers of the tiles' yields; invalidated, the patch's renderers generate their content again. The anomaly
        /// renderer puts the ruins' piece on their tile.
        /// </summary>
        [Fact]
        public void ThePatchRenderersGenerateTheirContentFromTheWorldAndAgainWhenDirty()
        {
            UnityEngine.EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            City city = EmpireCityTests.FoundCity(game, game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController);
            WorldView worldView = Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView as WorldView;
            WorldViewTests.LookAt(worldView, city.WorldPosition);
            WorldPatch patch = worldView.CurrentWorldViewTechnique.WorldController.WorldColumns[city.WorldPosition.Column / 10].WorldPatches[city.WorldPosition.Row / 10];
            List<PatchRenderer> renderers = WorldViewTests.Renderers(patch);
            Assert.Single(WorldViewTests.Content<Primitive>(renderers[1], "primitives"), line => line.PrimitiveLayerMask == PrimitiveLayerMask.RegionLine);
            Assert.Single(WorldViewTests.Content<InstanciedMeshBlock>(renderers[1], "instanciedMeshBlocks"), block => !block.Empty);
            Assert.Equal(2, WorldViewTests.Content<InstanciedMeshBlock>(renderers[2], "instanciedMeshBlocks").Count(block => !block.Empty));
            InstanciedMeshBlock vegetation = Assert.Single(WorldViewTests.Content<InstanciedMeshBlock>(renderers[3], "instanciedMeshBlocks"), block => !block.Empty);
            Assert.Contains(patch.RootedTransform.GetComponentsInChildren<UnityEngine.Transform>(true), child => child.name == "Wall" && child.parent.name == "DistrictSeparation");
            GameManager.Preferences.GameplayGraphicOptions.DisplayFidsEverywhere = true;
            WorldViewTests.LookAt(worldView, city.WorldPosition);
            GameManager.Preferences.GameplayGraphicOptions.DisplayFidsEverywhere = false;
            Assert.Single(WorldViewTests.Content<InstanciedMeshBlock>(renderers[6], "instanciedMeshBlocks"), block => !block.Empty);

            patch.Invalidate(uint.MaxValue);
            Assert.All(renderers.Take(4), renderer => Assert.True(renderer.IsDirty));
            WorldViewTests.LookAt(worldView, city.WorldPosition);
            Assert.All(renderers.Take(4), renderer => Assert.False(renderer.IsDirty));
            Assert.DoesNotContain(vegetation, WorldViewTests.Content<InstanciedMeshBlock>(renderers[3], "instanciedMeshBlocks"));
            Assert.Single(WorldViewTests.Content<InstanciedMeshBlock>(renderers[3], "instanciedMeshBlocks"), block => !block.Empty);

            // The ruins that the generator places get their piece from the anomaly renderer once an army explores them.
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            IWorldPositionningService positionning = game.GetService<IWorldPositionningService>();
            WorldPosition ruins = Enumerable.Range(0, game.World.WorldParameters.Rows * game.World.WorldParameters.Columns).Select(tile => new WorldPosition(tile / game.World.WorldParameters.Columns, tile % game.World.WorldParameters.Columns)).Single(position => positionning.GetAnomalyType(position) != 0);
            Assert.Contains(ruins.GetNeighbours(game.World.WorldParameters), position => ArmyUnitTests.Post(playerController, new OrderSpawnArmy(playerController.Empire.Index, position, "UnitDesignSoldier")));
            WorldViewTests.LookAt(worldView, ruins);
            Assert.Single(WorldViewTests.Content<Primitive>(WorldViewTests.Renderers(worldView.CurrentWorldViewTechnique.WorldController.WorldColumns[ruins.Column / 10].WorldPatches[ruins.Row / 10])[4], "primitives"));
            UnityEngine.EngineLoop.Reset();
        }

        /// <summary>
        /// The items of that list of the renderer's content (clearable and not).
        /// </summary>
        internal static List<T> Content<T>(PatchRenderer renderer, string list)
        {
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            return new[] { "clearableGraphicContent", "notClearableGraphicContent" }.Select(name => typeof(PatchRenderer).GetField(name, flags).GetValue(renderer)).SelectMany(content => (List<T>)content.GetType().GetField(list, flags).GetValue(content)).ToList();
        }

        internal static List<PatchRenderer> Renderers(WorldPatch patch)
        {
            return (List<PatchRenderer>)typeof(WorldPatch).GetField("patchRenderers", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(patch);
        }

        /// <summary>
        /// In a Dev build, Alt+F1 opens the world view's cheat keys; F4 then changes the season through the command
        /// service (/WinterIsComing in summer: the change of season is ordered and the empires take the winter's
        /// descriptor) and shows the output in the console, and F4 again brings the summer back (/LetTheSunshineIn).
        /// </summary>
        [Fact]
        public void InADevBuildAltF1ThenF4ChangesTheSeason()
        {
            UnityEngine.EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            ISeasonService seasonService = game.Services.GetService<ISeasonService>();
            ConsolePanel console = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<ConsolePanel>();
            Assert.Equal("Summer", seasonService.GetCurrentSeason().SeasonDefinition.SeasonName);
            WorldViewTests.SetAccessibility(Cyrotor.Unity.Runtime.Accessibility.Dev);
            try
            {
                UnityEngine.Input.HeldKeys.Add(UnityEngine.KeyCode.LeftAlt);
                WorldViewTests.Press(UnityEngine.KeyCode.F1);
                UnityEngine.Input.HeldKeys.Remove(UnityEngine.KeyCode.LeftAlt);
                WorldViewTests.Press(UnityEngine.KeyCode.F4);
                UnityEngine.EngineLoop.Run(10);
                Assert.Equal("Winter", seasonService.GetCurrentSeason().SeasonDefinition.SeasonName);
                Assert.All(game.Empires, empire => Assert.Contains(empire.GetDescriptors(), descriptor => descriptor.Name == "SeasonWinter"));
                Assert.Contains("The season changes to Winter.", console.OutputContainer.GetComponentsInChildren<AgePrimitiveLabel>().Select(line => line.Text));

                WorldViewTests.Press(UnityEngine.KeyCode.F4);
                UnityEngine.EngineLoop.Run(10);
                Assert.Equal("Summer", seasonService.GetCurrentSeason().SeasonDefinition.SeasonName);
                Assert.DoesNotContain(game.Empires[0].GetDescriptors(), descriptor => descriptor.Name == "SeasonWinter");
            }
            finally
            {
                WorldViewTests.SetAccessibility(Cyrotor.Unity.Runtime.Accessibility.Public);
            }

            UnityEngine.EngineLoop.Reset();
        }

        /// <summary>
        /// In a Dev build, commands typed into the console's text field run when validated: /LightMeUp gives the
        /// player's empire every technology (and era); /ShowMeTheWay and /IAmACheater report that the game has no edicts
        /// and no cheaters' shortcuts.
        /// </summary>
        [Fact]
        public void TheCommandsTypedIntoTheConsoleRun()
        {
            UnityEngine.EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::Empire empire = (global::Empire)game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
            DepartmentOfScience science = empire.GetAgency<DepartmentOfScience>();
            DepartmentOfScience.ConstructibleElement[] technologies = Databases.GetDatabase<global::ConstructibleElement>(false).OfType<DepartmentOfScience.ConstructibleElement>().ToArray();
            Assert.Contains(technologies, technology => science.GetTechnologyState(technology) != DepartmentOfScience.ConstructibleElement.State.Researched);
            ConsolePanel console = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<ConsolePanel>();
            console.Show();
            UnityEngine.EngineLoop.Run(2);
            WorldViewTests.SetAccessibility(Cyrotor.Unity.Runtime.Accessibility.Dev);
            try
            {
                foreach (string command in new[] { "/LightMeUp", "/ShowMeTheWay", "/IAmACheater" })
                {
                    console.InputTextfield.Type(command);
                    console.InputTextfield.Validate();
                }
            }
            finally
            {
                WorldViewTests.SetAccessibility(Cyrotor.Unity.Runtime.Accessibility.Public);
            }

            Assert.All(technologies, technology => Assert.Equal(DepartmentOfScience.ConstructibleElement.State.Researched, science.GetTechnologyState(technology)));
            Assert.Equal(DepartmentOfScience.GetMaxEraNumber(), science.CurrentTechnologyEraNumber);
            string[] lines = console.OutputContainer.GetComponentsInChildren<AgePrimitiveLabel>().Select(line => line.Text).ToArray();
            Assert.Contains("This game has no edicts to make progress.", lines);
            Assert.Contains("This game has no keyboard shortcuts for cheaters to change.", lines);
            UnityEngine.EngineLoop.Reset();
        }

        /// <summary>
        /// Holds the key for a frame and lets it go the next.
        /// </summary>
        internal static void Press(UnityEngine.KeyCode key)
        {
            UnityEngine.Input.HeldKeys.Add(key);
            UnityEngine.EngineLoop.Update();
            UnityEngine.Input.HeldKeys.Remove(key);
            UnityEngine.EngineLoop.Update();
        }

        /// <summary>
        /// Makes the build's version the accessibility's, as a build of that accessibility is made.
        /// </summary>
        private static void SetAccessibility(Cyrotor.Unity.Runtime.Accessibility accessibility)
        {
            typeof(Cyrotor.Unity.Framework.Version).GetProperty("Accessibility").SetValue(Cyrotor.Unity.Framework.Application.Version, accessibility);
        }

        /// <summary>
        /// Focuses the world view's camera on the tile and runs frames (culling, labels).
        /// </summary>
        internal static void LookAt(WorldView worldView, WorldPosition position)
        {
            ((IWorldViewCameraController)worldView.CameraController).FocusCameraAt(position, true, false);
            for (int frame = 0; frame < 30; frame++)
            {
                UnityEngine.EngineLoop.Update();
            }
        }

        /// <summary>
        /// The screen point of the anchor of the entity's world object, which stands on the entity's tile.
        /// </summary>
        private static UnityEngine.Vector3 Anchor(WorldView worldView, IGameEntity entity, WorldPosition position)
        {
            UnityEngine.GameObject gameObject;
            Assert.True(worldView.CurrentWorldViewTechnique.GetService<IWorldEntityFactoryService>().TryGetValue(entity.GUID, out gameObject));
            UnityEngine.Vector3 tile = worldView.CurrentWorldViewTechnique.GetService<IGlobalPositionningService>().Get3DPosition(position);
            Assert.Equal(tile.x, gameObject.transform.position.x, 3);
            Assert.Equal(tile.z, gameObject.transform.position.z, 3);
            return worldView.CameraController.Camera.WorldToScreenPoint(((IWorldEntityWithInterfaceConstraintCulling)gameObject.GetComponent<WorldEntity>()).AnchorPosition);
        }

        /// <summary>
        /// The centre of a hex in the world's layout (radius 1, odd rows shifted east).
        /// </summary>
        private static Vector2 Centre(int row, int column)
        {
            return new Vector2(column * WorldViewTests.Apothem * 2f + WorldViewTests.Apothem + (row % 2 != 0 ? WorldViewTests.Apothem : 0f), row * 1.5f + 1f);
        }

        private static void ReadGeneratedGeometry(out WorldMeshes meshes, out WorldData data)
        {
            string directory = Directory.CreateTempSubdirectory().FullName;
            string outputPath = System.IO.Path.Combine(directory, "WorldGeneratorOutput.zip");
            string configurationPath = System.IO.Path.Combine(directory, "WorldGeneratorConfiguration.xml");
            File.WriteAllText(configurationPath, string.Format(WorldViewTests.Configuration, directory, outputPath));
            Assert.Equal(0, generator::WorldGenerator.Program.Main(new[] { configurationPath }));
            using (Archive archive = Archive.Open(outputPath, ArchiveMode.Open))
            {
                MemoryStream meshesStream;
                MemoryStream dataStream;
                Assert.True(archive.TryGet(DefaultWorldViewTechniqueEntries.Meshes, out meshesStream));
                Assert.True(archive.TryGet(DefaultWorldViewTechniqueEntries.Data, out dataStream));
                meshes = WorldMeshes.LoadFromFile(new BinaryReader(meshesStream));
                data = WorldData.LoadFromFile(new BinaryReader(dataStream));
            }
        }

        private static class DefaultWorldViewTechniqueEntries
        {
            public const string Meshes = "World/Geometry/WorldMeshes.bin";

            public const string Data = "World/Geometry/WorldData.bin";
        }

        /// <summary>
        /// In a battle of a started game the world encounter finds the art it loads by path (no missing prefab is
        /// logged): the battle area's boundary stands on the area's patch, its mesh filled along the area's edge.
        /// </summary>
        [Fact]
        public void ABattleFindsItsBoundaryAndReinforcementPointArt()
        {
            UnityEngine.EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            Army[] armies = EncounterTests.SpawnArmiesBeside(game, playerController);
            WorldController worldController = ((WorldView)Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView).CurrentWorldViewTechnique.WorldController;
            List<string> logged = new List<string>();
            Cyrotor.Diagnostics.MessageLoggedEventHandler log = (message) => logged.Add(message.Message);
            UnityEngine.Transform patch = null;
            UnityEngine.GameObject boundary = null;
            EventHandler<EncounterRepositoryChangeEventArgs> join = (sender, e) =>
            {
                Encounter encounter;
                if (game.GetService<IEncounterRepositoryService>().TryGetValue(e.EncounterGUID, out encounter))
                {
                    encounter.TargetingPhaseStart += (s, args) =>
                    {
                        WorldPosition area = encounter.WorldArea.WorldPositions[0];
                        patch = worldController.WorldColumns[area.Column / 10].WorldPatches[area.Row / 10].RootedTransform;
                        boundary = patch.GetComponentsInChildren<UnityEngine.MeshFilter>().Select(filter => filter.gameObject).SingleOrDefault(child => child.name == "WorldEncounterBoundary(Clone)");
                    };
                }
            };
            game.GetService<IEncounterRepositoryService>().EncounterRepositoryChange += join;
            Cyrotor.Diagnostics.Diagnostics.MessageLogged += log;
            Assert.Equal("BattleHasEnded", EncounterTests.Fight(game, playerController, new OrderAttack(playerController.Empire.Index, armies[0].GUID, armies[1].GUID)).Last());
            Cyrotor.Diagnostics.Diagnostics.MessageLogged -= log;
            game.GetService<IEncounterRepositoryService>().EncounterRepositoryChange -= join;

            Assert.DoesNotContain(logged, line => line.Contains("Missing Prefab"));
            Assert.NotNull(boundary);
            Assert.Same(patch, boundary.transform.parent);
            Assert.NotEmpty(boundary.GetComponent<UnityEngine.MeshFilter>().mesh.vertices);
            UnityEngine.EngineLoop.Reset();
        }
    }
}
