using System;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class WorldTests
    {
        private const string Configuration = "<WorldGeneratorConfiguration><OutputDirectory>{0}</OutputDirectory><OutputPath>{1}</OutputPath>"
            + "<SettingsPath>./WorldGeneratorSettings.xml</SettingsPath><Properties><Width>20</Width><Height>16</Height><Seed>7</Seed></Properties>"
            + "<Empires><Empire Name=\"FactionA\" /><Empire Name=\"FactionB\" /></Empires><PointOfInterestTemplates /></WorldGeneratorConfiguration>";

        [Fact]
        public void TheGeneratorMakesAWorldThatLoads()
        {
            global::World world = WorldTests.GenerateWorld();

            Assert.Equal(20, world.WorldParameters.Columns);
            Assert.Equal(16, world.WorldParameters.Rows);
            Assert.True(world.Regions[0].IsOcean);
            Assert.True(world.Regions.Skip(1).All(region => region.IsContinent && region.WorldPositions.Length > 0));
            Assert.Equal(2, world.SpawnLocations.Length);
            short[] spawnRegions = world.SpawnLocations.Select(spawn => world.GetMap<Cyrotor.Utilities.Maps.GridMap<short>>(WorldAtlas.Maps.Regions).GetValue(spawn.Row, spawn.Column)).ToArray();
            Assert.True(spawnRegions.All(region => region > 0) && spawnRegions.Distinct().Count() == 2);
            string type;
            PointOfInterestDefinition village = world.PointOfInterestDefinitions.First(definition => definition.TryGetValue("Type", out type) && type == "Village");
            Assert.DoesNotContain(world.Regions.First(region => region.WorldPositions.Contains(village.WorldPosition)).Index, spawnRegions.Select(index => (int)index));
        }

        [Fact]
        public void PathfindingFindsAPathOverLandAndNoneIntoTheSea()
        {
            EngineLoop.Reset();
            Databases.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Data"));
            global::World world = WorldTests.GenerateWorld();
            global::Game game = new global::Game();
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
            Assert.Null(pathfinding.FindPath(walker, start, sea));
            EngineLoop.Reset();
        }

        [Fact]
        public void AGeneratorThatFailsRaisesWorldGeneratorException()
        {
            WorldGeneratorConfiguration configuration = new WorldGeneratorConfiguration();
            configuration.OutputDirectory = Directory.CreateTempSubdirectory().FullName;
            configuration.OutputPath = System.IO.Path.Combine(configuration.OutputDirectory, "WorldGeneratorOutput.zip");
            configuration.Properties["Width"] = "3";

            WorldGeneratorException exception = Assert.Throws<WorldGeneratorException>(() => global::World.Generate(configuration));
            Assert.Contains("3x16", exception.Message);
        }

        private static global::World GenerateWorld()
        {
            string directory = Directory.CreateTempSubdirectory().FullName;
            string outputPath = System.IO.Path.Combine(directory, "WorldGeneratorOutput.zip");
            string configurationPath = System.IO.Path.Combine(directory, "WorldGeneratorConfiguration.xml");
            File.WriteAllText(configurationPath, string.Format(WorldTests.Configuration, directory, outputPath));
            global::World.RunGenerator(configurationPath);
            global::World world = new global::World();
            world.Load(outputPath);
            return world;
        }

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
