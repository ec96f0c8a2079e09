/*
 * World generation and pathfinding tests. GenerateWorld fills the Configuration template with a
 * new temp directory, an output path and a size, runs the world generator on that file and loads
 * the resulting archive into a World. The pathfinding tests avoid a full game: they register a
 * bare Game through TestGameService so that lookups of IGameService resolve, then add a
 * PathfindingManager as the game's pathfinding service before loading the world. The river test
 * instead starts a full game and inspects the rendered world view through WorldViewTests helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Utilities.Maps;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class WorldTests
    {
        /// <summary>
        /// The placeholders are {0} output directory, {1} output archive path, {2} width and {3}
        /// height. The seed is fixed so every run gets the same world, and the two listed empires
        /// are why two spawn locations are expected.
        /// </summary>
        private const string Configuration = "<WorldGeneratorConfiguration><OutputDirectory>{0}</OutputDirectory><OutputPath>{1}</OutputPath>"
            + "<SettingsPath>./WorldGeneratorSettings.xml</SettingsPath><Properties><Width>{2}</Width><Height>{3}</Height><Seed>7</Seed></Properties>"
            + "<Empires><Empire Name=\"FactionA\" /><Empire Name=\"FactionB\" /></Empires><PointOfInterestTemplates /></WorldGeneratorConfiguration>";

        [Fact]
        public void TheGeneratorMakesAWorldThatLoads()
        {
            global::World world = WorldTests.GenerateWorld();

            // These match GenerateWorld's default size of 20 by 16.
            Assert.Equal(20, world.WorldParameters.Columns);
            Assert.Equal(16, world.WorldParameters.Rows);
            // Region 0 is the ocean; every other region must be continental and own at least one
            // tile.
            Assert.True(world.Regions[0].IsOcean);
            Assert.True(world.Regions.Skip(1).All(region => region.IsContinent && region.WorldPositions.Length > 0));
            Assert.Equal(2, world.SpawnLocations.Length);
            // For each spawn location, reads its region index from the Regions grid map at (row,
            // column).
            short[] spawnRegions = world.SpawnLocations.Select(spawn => world.GetMap<Cyrotor.Utilities.Maps.GridMap<short>>(WorldAtlas.Maps.Regions).GetValue(spawn.Row, spawn.Column)).ToArray();
            // Every spawn must be outside region 0, the ocean, and the two spawns must lie in
            // different regions.
            Assert.True(spawnRegions.All(region => region > 0) && spawnRegions.Distinct().Count() == 2);
            string type;
            PointOfInterestDefinition village = world.PointOfInterestDefinitions.First(definition => definition.TryGetValue("Type", out type) && type == "Village");
            // The region holding the first village must not be one of the spawn regions; the short
            // indices are widened to int for the comparison.
            Assert.DoesNotContain(world.Regions.First(region => region.WorldPositions.Contains(village.WorldPosition)).Index, spawnRegions.Select(index => (int)index));
        }

        [Fact]
        public void PathfindingFindsAPathOverLandAndNoneIntoTheSea()
        {
            EngineLoop.Reset();
            // Loads the databases from the Data folder next to the test binaries, since no
            // bootloader runs here.
            Databases.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Data"));
            global::World world = WorldTests.GenerateWorld();
            global::Game game = new global::Game();
            // Without this registration, code that looks up IGameService would find no game.
            Services.AddService<IGameService>(new TestGameService(game));
            PathfindingManager pathfinding = new GameObject("Pathfinding").AddComponent<PathfindingManager>();
            game.AddService<IPathfindingService>(pathfinding);
            pathfinding.Load(world);
            PathfindingContext walker = new PathfindingContext(GameEntityGUID.Zero, null, PathfindingMovementCapacity.Ground, 4f, 4f);

            WorldPosition start = world.SpawnLocations[0];
            WorldPosition goal = world.SpawnLocations[1];
            PathfindingResult path = pathfinding.FindPath(walker, start, goal);
            Assert.NotNull(path);
            Assert.Equal(goal, path.Goal);
            WorldPosition sea = world.Regions[0].WorldPositions[0];
            // The goal is an ocean tile, which a ground walker cannot reach, so no path is
            // returned.
            Assert.Null(pathfinding.FindPath(walker, start, sea));
            EngineLoop.Reset();
        }

        /// <summary>
        /// The pathfinding labels each separate piece of land: a sea with more than 254 two-tile islands (two tiles in
        /// three of every other row) loads.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task PathfindingLoadsASeaOfMoreThan254Islands()
        {
            EngineLoop.Reset();
            Databases.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Data"));
            global::World world = WorldTests.GenerateWorld(48, 34);
            GridMap<byte> terrain = world.GetMap<GridMap<byte>>(WorldAtlas.Maps.Terrain);
            // The land and sea values are sampled from a spawn tile and an ocean tile rather than
            // written as constants.
            byte land = terrain.GetValue(world.SpawnLocations[0].Row, world.SpawnLocations[0].Column);
            byte sea = terrain.GetValue(world.Regions[0].WorldPositions[0].Row, world.Regions[0].WorldPositions[0].Column);
            for (int index = 0; index < terrain.Data.Length; index++)
            {
                // The test treats Data as row-major, so index / 48 is the row. Because 48 is
                // divisible by 3, index % 3 equals the column modulo 3. Even rows therefore read
                // land, land, sea across their columns, giving 16 two-tile islands per row. The 17
                // even rows of 34 give 272 islands, and the all-sea odd rows between them keep the
                // islands apart.
                terrain.Data[index] = (index / 48 % 2 == 0 && index % 3 != 2) ? land : sea;
            }
            global::Game game = new global::Game();
            Services.AddService<IGameService>(new TestGameService(game));
            PathfindingManager pathfinding = new GameObject("Pathfinding").AddComponent<PathfindingManager>();
            game.AddService<IPathfindingService>(pathfinding);

            // The load runs on a worker thread; if it does not finish within 60 seconds, WaitAsync
            // throws a TimeoutException and the test fails.
            await System.Threading.Tasks.Task.Run(() => pathfinding.Load(world)).WaitAsync(TimeSpan.FromSeconds(60));
            EngineLoop.Reset();
        }

        [Fact]
        public void AGeneratorThatFailsRaisesWorldGeneratorException()
        {
            WorldGeneratorConfiguration configuration = new WorldGeneratorConfiguration();
            configuration.OutputDirectory = Directory.CreateTempSubdirectory().FullName;
            configuration.OutputPath = System.IO.Path.Combine(configuration.OutputDirectory, "WorldGeneratorOutput.zip");
            // Only the width is set; the expected message names the size as 3x16.
            configuration.Properties["Width"] = "3";

            WorldGeneratorException exception = Assert.Throws<WorldGeneratorException>(() => global::World.Generate(configuration));
            Assert.Contains("3x16", exception.Message);
        }

        /// <summary>
        /// The river and the relief on the map. The generated world's river rises on a mountain in its middle; once an
        /// army explores the source, its patch shows the river's line and the level lines of its relief (primitives that
        /// the region renderer makes from the geometry's line meshes), and the cliff renderer puts the waterfall's top and
        /// bottom on the edge where the river falls from the mountain to its next tile.
        /// </summary>
        [Fact]
        public void AnExploredPatchShowsTheRiverItsWaterfallAndTheLevelLinesOfItsRelief()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            WorldPosition[] river = game.World.GetMap<Map<WorldRiver>>(WorldAtlas.Tables.Rivers).Data[0].RiverPositions;
            Assert.Contains(river[0].GetNeighbours(game.World.WorldParameters), position => ArmyUnitTests.Post(playerController, new OrderSpawnArmy(playerController.Empire.Index, position, "UnitDesignSoldier")));
            WorldView worldView = Services.GetService<Cyrotor.Unity.View.IViewService>().CurrentView as WorldView;
            WorldViewTests.LookAt(worldView, river[0]);

            // Columns and patches are taken in blocks of 10 tiles. For example, row 13, column 25
            // selects world column 2 and patch 1.
            WorldPatch patch = worldView.CurrentWorldViewTechnique.WorldController.WorldColumns[river[0].Column / 10].WorldPatches[river[0].Row / 10];
            // Reads the content named "primitives" from the second renderer of the patch.
            List<Primitive> lines = WorldViewTests.Content<Primitive>(WorldViewTests.Renderers(patch)[1], "primitives");
            Assert.Single(lines, line => line.PrimitiveLayerMask == PrimitiveLayerMask.RiverLine && line.PrimitiveMesh.vertexCount > 0);
            Assert.Single(lines, line => line.PrimitiveLayerMask == PrimitiveLayerMask.LevelLine && line.PrimitiveMesh.vertexCount > 0);
            IGlobalPositionningService positionning = worldView.CurrentWorldViewTechnique.GetService<IGlobalPositionningService>();
            Vector3 source = positionning.Get3DPosition(river[0]);
            Vector3 below = positionning.Get3DPosition(river[1]);
            // Searching with true also finds inactive children, so the activeSelf check that
            // follows is meaningful; Single requires exactly one child per name prefix.
            Transform[] waterFalls = new[] { "Fx_WaterFall_01", "Fx_WaterFall_02" }.Select(name => Assert.Single(patch.RootedTransform.GetComponentsInChildren<Transform>(true), child => child.name.StartsWith(name))).ToArray();
            Assert.All(waterFalls, waterFall => Assert.True(waterFall.gameObject.activeSelf));
            // Horizontally, each waterfall sits at the midpoint of the two tiles, to 3 decimals.
            // For example, a source at x 10, z 4 and the next tile at x 12, z 6 put it at x 11, z
            // 5.
            Assert.All(waterFalls, waterFall => Assert.Equal(0f, Vector3.Distance(new Vector3(waterFall.position.x, 0f, waterFall.position.z), new Vector3(source.x + below.x, 0f, source.z + below.z) * 0.5f), 3));
            // The waterfall's top is at the source's height and its bottom at the lower tile's
            // height.
            Assert.Equal(source.y, waterFalls[0].position.y, 3);
            Assert.Equal(below.y, waterFalls[1].position.y, 3);
            Assert.True(source.y > below.y);
            EngineLoop.Reset();
        }

        private static global::World GenerateWorld(int width = 20, int height = 16)
        {
            string directory = Directory.CreateTempSubdirectory().FullName;
            string outputPath = System.IO.Path.Combine(directory, "WorldGeneratorOutput.zip");
            string configurationPath = System.IO.Path.Combine(directory, "WorldGeneratorConfiguration.xml");
            // Each call writes into its own new temp directory, so generated worlds from different
            // tests never share files.
            File.WriteAllText(configurationPath, string.Format(WorldTests.Configuration, directory, outputPath, width, height));
            global::World.RunGenerator(configurationPath);
            global::World world = new global::World();
            world.Load(outputPath);
            return world;
        }

        /// <summary>
        /// A minimal IGameService that only serves the game it was given: its events are never
        /// raised, and CreateGame throws NotSupportedException.
        /// </summary>
        private class TestGameService : IGameService
        {
            public TestGameService(IGame game)
            {
                this.Game = game;
            }

            public event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

            public event EventHandler<CreateGameProgressChangeEventArgs> CreateGameProgressChange;

            public event EventHandler<GameChangeEventArgs> GameChange;

            public IGame Game { get; private set; }

            public void CreateGame()
            {
                throw new NotSupportedException();
            }
        }
    }
}
