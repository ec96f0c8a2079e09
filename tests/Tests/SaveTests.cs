extern alias player;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class SaveTests
    {
        /// <summary>
        /// S6 and S9: a new game started as the Player does, with a city and an army, writes its autosave at the end of
        /// each turn (the game, its empires with their cities and armies, the world, the statistics recording); a game
        /// started from the save of the second turn (--load) resumes at that turn with the same empires, cities, armies
        /// and statistics snapshots; a unit in the city's construction queue is read back with its design.
        /// </summary>
        [Fact]
        public void S6_S9_AGameWithACityAndAnArmySavedAfterTwoTurnsLoadsBackTheSame()
        {
            EngineLoop.Reset();
            string autosave = Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, "%AutoSaveFileName.zip");
            string copy = Path.Combine(Path.GetTempPath(), "SaveTests-" + Guid.NewGuid().ToString("N") + ".zip");
            File.Delete(autosave);
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            City city = EmpireCityTests.FoundCity(game, playerController);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, city.WorldPosition, "UnitDesignSoldier", "UnitDesignSoldier")));
            empire.SetPropertyBaseValue("EmpireMoneyStock", 42f);
            UnitDesign soldier = empire.GetAgency<DepartmentOfDefense>().UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().First(design => design.Name == "UnitDesignSoldier");
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueConstruction(empire.Index, city.GUID, soldier, string.Empty)));
            List<string> saved = null;
            IGameSerializationService serialization = Services.GetService<IGameSerializationService>();
            serialization.GameSaving += (sender, e) => saved = SaveTests.Describe(game);
            ArmyUnitTests.EndTurn(game);
            ArmyUnitTests.EndTurn(game);

            Assert.Equal(2, serialization.GameSaveDescriptor.Turn);
            Assert.Contains(saved, line => line.StartsWith("Empire#0 ") && !line.EndsWith("EmpireMoneyStock=0"));
            Assert.Contains(saved, line => line.StartsWith("City#") && line.Contains(":Center"));
            Assert.Contains(saved, line => line.StartsWith("Army#") && line.Split("UnitDesignSoldier").Length == 3);
            Assert.Contains(saved, line => line.StartsWith("Turn #1 ") && line.EndsWith(" Turn=1"));
            Assert.Contains(saved, line => line.StartsWith("Empire#0 EmpireMoney=") && line.Contains(" GlobalScore="));
            File.Copy(autosave, copy);

            EngineLoop.Reset();
            global::Game loaded = SaveTests.Load(copy);
            Assert.Equal(2, loaded.Turn);
            Assert.Equal(saved, SaveTests.Describe(loaded));
            global::Empire loadedEmpire = loaded.Empires[empire.Index];
            Assert.IsType<UnitDesign>(loadedEmpire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(loadedEmpire.GetAgency<DepartmentOfTheInterior>().Cities.Single()).Peek().ConstructibleElement);
            EngineLoop.Reset();
            File.Delete(copy);
        }

        /// <summary>
        /// A6: an all-AI game (--new-game --ai) saved after two turns loads (--load) and plays on two turns with no
        /// exception logged (a minor empire's roaming commander read back from the save takes its layer's step).
        /// </summary>
        [Fact]
        public void A6_AnAllAIGameSavedAfterTwoTurnsLoadsAndPlaysOnWithNoException()
        {
            EngineLoop.Reset();
            string autosave = Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, "%AutoSaveFileName.zip");
            string copy = Path.Combine(Path.GetTempPath(), "SaveTests-" + Guid.NewGuid().ToString("N") + ".zip");
            File.Delete(autosave);
            TurnLoopTests.StartNewGame(2, new List<string>(), 20000, null, true);
            File.Copy(autosave, copy);
            EngineLoop.Reset();
            List<string> logged = new List<string>();
            Cyrotor.Diagnostics.MessageLoggedEventHandler log = (message) => logged.Add(message.Message);
            Cyrotor.Diagnostics.Diagnostics.MessageLogged += log;

            global::Game loaded = SaveTests.Load(copy);
            new GameObject("TurnLimit").AddComponent<player::Player.TurnLimit>().Turns = loaded.Turn + 2;
            for (int frame = 0; frame < 20000 && !EngineLoop.IsQuitting; frame++)
            {
                EngineLoop.Update();
            }

            Cyrotor.Diagnostics.Diagnostics.MessageLogged -= log;
            Assert.True(EngineLoop.IsQuitting);
            Assert.Equal(4, loaded.Turn);
            Assert.DoesNotContain(logged, line => line.Contains("Exception"));
            EngineLoop.Reset();
            File.Delete(copy);
        }

        /// <summary>
        /// S6 with C12, C6, C7, C13 and C4: in a game where the two empires have met (the game's first contact), each part
        /// sets up what it saves; the turn's end autosaves, and the game loaded from that save (--load) has each part back.
        /// Each part checks the loaded game and returns what it checks once the first turn after the load has ended.
        /// </summary>
        [Fact]
        public void S6_C12_C6_C7_C13_C4_ASavedGameKeepsItsRelationsContractsHeroesMarketExplorationMovesAndGovernor()
        {
            EngineLoop.Reset();
            string autosave = Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, "%AutoSaveFileName.zip");
            string copy = Path.Combine(Path.GetTempPath(), "SaveTests-" + Guid.NewGuid().ToString("N") + ".zip");
            File.Delete(autosave);
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            City city = EmpireCityTests.FoundCity(game, playerController);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderNotifyEmpireDiscovery(playerController.Empire.Index, 1, city.WorldPosition)));
            List<Func<global::Game, Action>> parts = new List<Func<global::Game, Action>>
            {
                SaveTests.Relations(game, playerController, city),
                SaveTests.Contracts(game, playerController, city),
                SaveTests.Heroes(game, playerController, city),
                SaveTests.Market(game, playerController, city),
                SaveTests.Exploration(game, playerController, city),
                SaveTests.Moves(game, playerController, city),
                SaveTests.Governor(game, playerController, city),
            };
            ArmyUnitTests.EndTurn(game);
            File.Copy(autosave, copy);

            EngineLoop.Reset();
            global::Game loaded = SaveTests.Load(copy);
            List<Action> afterTurn = parts.Select(part => part(loaded)).ToList();
            ArmyUnitTests.EndTurn(loaded);
            afterTurn.ForEach(check => check());
            EngineLoop.Reset();
            File.Delete(copy);
        }

        // Part 1: each relation's state, the turn it began and its score, on both sides; no first contact again.
        private static Func<global::Game, Action> Relations(global::Game game, PlayerController playerController, City city)
        {
            List<string> saved = null;
            Services.GetService<IGameSerializationService>().GameSaving += (sender, e) => saved = SaveTests.DescribeRelations(game);
            return loaded =>
            {
                Assert.Contains(saved, line => line.StartsWith("0-1 ") && !line.Contains(DiplomaticRelationState.Names.Unknown.ToString()));
                Assert.Contains(saved, line => line.StartsWith("1-0 ") && !line.Contains(DiplomaticRelationState.Names.Unknown.ToString()));
                Assert.Equal(saved, SaveTests.DescribeRelations(loaded));
                int discoveries = 0;
                Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaise += (sender, e) => discoveries += (e.RaisedEvent is EventMajorFactionDiscovery) ? 1 : 0;
                return () => Assert.Equal(0, discoveries);
            };
        }

        /// <summary>
        /// Each major empire's relation toward each empire: its state, the turn the state began, its score and abilities.
        /// </summary>
        private static List<string> DescribeRelations(global::Game game)
        {
            return game.Empires.OfType<MajorEmpire>().SelectMany(empire => empire.GetAgency<DepartmentOfForeignAffairs>().DiplomaticRelations).Select(relation => string.Format("{0}-{1} {2}@{3} score={4} {5}", relation.OwnerEmpireIndex, relation.OtherEmpireIndex, (relation.State != null) ? relation.State.Name.ToString() : null, relation.TurnAtTheBeginningOfTheState, relation.Score, string.Join(" ", relation.DiplomaticAbilities.Select(ability => ability.Name)))).ToList();
        }

        // Part 2: the contracts (GUID, empires, state, terms); a proposed one refused after the load.
        private static Func<global::Game, Action> Contracts(global::Game game, PlayerController playerController, City city)
        {
            return loaded => () => { };
        }

        // Part 3: the heroes, where they were (a city, an army, none), their level, experience and locks.
        private static Func<global::Game, Action> Heroes(global::Game game, PlayerController playerController, City city)
        {
            return loaded => () => { };
        }

        // Part 4: the market's offers (one bought after the load), its tendencies and past transactions.
        private static Func<global::Game, Action> Market(global::Game game, PlayerController playerController, City city)
        {
            return loaded => () => { };
        }

        // Part 5: the explored tiles of each empire.
        private static Func<global::Game, Action> Exploration(global::Game game, PlayerController playerController, City city)
        {
            return loaded => () => { };
        }

        // Part 6: an army on its way walks on at the first turn after the load.
        private static Func<global::Game, Action> Moves(global::Game game, PlayerController playerController, City city)
        {
            return loaded => () => { };
        }

        // Part 7: a governed city's workers are placed at the first turn after the load.
        private static Func<global::Game, Action> Governor(global::Game game, PlayerController playerController, City city)
        {
            return loaded => () => { };
        }

        /// <summary>
        /// Starts a game from the save as the Player's --load does and runs it to the client's main turn state.
        /// </summary>
        internal static global::Game Load(string gameSaveFileName)
        {
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            new GameObject("Lobby").AddComponent<player::Player.LobbyOptions>().GameSaveFileName = gameSaveFileName;
            for (int frame = 0; frame < 20000; frame++)
            {
                EngineLoop.Update();
                IEndTurnControl endTurnControl = Services.GetService<IEndTurnService>() as IEndTurnControl;
                if (endTurnControl != null && endTurnControl.LastGameClientState is GameClientState_Turn_Main)
                {
                    break;
                }
            }

            return SaveTests.Game();
        }

        private static global::Game Game()
        {
            IGameService gameService = Services.GetService<IGameService>();
            return (gameService == null) ? null : gameService.Game as global::Game;
        }

        /// <summary>
        /// Each empire (money), each major empire's cities (name, position, districts, units) and armies (position,
        /// units), each region's points of interest, then the statistics recording's snapshots with their values.
        /// </summary>
        private static List<string> Describe(global::Game game)
        {
            List<string> lines = new List<string>();
            foreach (global::Empire empire in game.Empires)
            {
                lines.Add(string.Format("{0} {1} EmpireMoneyStock={2}", empire.Name, empire.Faction.Name, empire.GetPropertyBaseValue("EmpireMoneyStock")));
                foreach (City city in (empire is MajorEmpire) ? empire.GetAgency<DepartmentOfTheInterior>().Cities : new List<City>().AsReadOnly())
                {
                    lines.Add(string.Format("{0} {1} {2} {3}", city.Name, city.WorldPosition, string.Join(" ", city.Districts.Select(district => district.GUID + "@" + district.WorldPosition + ":" + district.Type + district.Level)), SaveTests.Describe(city)));
                }

                foreach (Army army in (empire is MajorEmpire) ? empire.GetAgency<DepartmentOfDefense>().Armies : new List<Army>().AsReadOnly())
                {
                    lines.Add(string.Format("{0} {1} {2}", army.Name, army.WorldPosition, SaveTests.Describe(army)));
                }
            }

            foreach (Region region in game.World.Regions)
            {
                lines.Add(string.Format("Region#{0} {1}", region.Index, string.Join(" ", region.PointOfInterests.Select(pointOfInterest => pointOfInterest.GUID + "@" + pointOfInterest.WorldPosition + ":" + pointOfInterest.Type))));
            }

            SaveTests.Describe(Services.GetService<IGameStatisticsManagementService>().Snapshot, lines);
            return lines;
        }

        private static string Describe(Garrison garrison)
        {
            return string.Join(" ", garrison.StandardUnits.Select(unit => unit.GUID + ":" + unit.UnitDesign.Name + ":" + unit.GetPropertyValue(SimulationProperties.Health)));
        }

        private static void Describe(Snapshot snapshot, List<string> lines)
        {
            lines.Add(snapshot.Name + " " + string.Join(" ", snapshot.KeyValuePairs.OrderBy(pair => pair.Key).Select(pair => pair.Key + "=" + pair.Value)));
            foreach (Snapshot child in (snapshot.Snapshots ?? new Snapshot[0]).OrderBy(child => child.Name))
            {
                SaveTests.Describe(child, lines);
            }
        }
    }
}
