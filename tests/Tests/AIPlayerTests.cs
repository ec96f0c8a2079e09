extern alias player;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class AIPlayerTests
    {
        /// <summary>
        /// A new game started as the Player does with --ai: the server's AI turn state loads the AI scheduler, which
        /// holds an AI player for each major empire, and each empire has an AI player controller to post through.
        /// </summary>
        [Fact]
        public void TheAITurnLoadsAnAIPlayerForEachMajorEmpire()
        {
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            new GameObject("Lobby").AddComponent<player::Player.LobbyOptions>().AllAI = true;
            global::GameServer gameServer = null;
            for (int frame = 0; frame < 20000 && (gameServer == null || gameServer.AIScheduler == null || !gameServer.AIScheduler.Initialized); frame++)
            {
                EngineLoop.Update();
                ISessionService sessionService = Services.GetService<ISessionService>();
                global::Session session = (sessionService == null) ? null : sessionService.Session as global::Session;
                gameServer = (session == null) ? null : session.GameServer as global::GameServer;
            }

            Assert.NotNull(gameServer);
            Assert.True(gameServer.AIScheduler.Initialized);
            int majorEmpires = 0;
            foreach (global::Empire empire in gameServer.Game.Empires)
            {
                Assert.NotNull(empire.PlayerControllers.AI);
                global::MajorEmpire majorEmpire = empire as global::MajorEmpire;
                global::AIPlayer.PlayerState playerState;
                if (majorEmpire != null)
                {
                    majorEmpires++;
                    Assert.True(gameServer.AIScheduler.TryGetMajorEmpireAIState(majorEmpire, out playerState));
                }
            }

            Assert.Equal(2, majorEmpires);
            EngineLoop.Reset();
        }

        /// <summary>
        /// In a started game the AI plays the major empire whose lobby slot is AI: once the empire has a city, its
        /// turn scores the tiles around the city (the expansion layer, through the world position evaluation helper)
        /// and queues a district extension on the best one through its AI player controller; the empire of the human
        /// slot stays Silent.
        /// </summary>
        [Fact]
        public void TheAIOfAMajorEmpireQueuesAnExtensionAndTheHumanSlotStaysSilent()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::MajorEmpire human = game.Empires.OfType<global::MajorEmpire>().First();
            global::MajorEmpire ai = game.Empires.OfType<global::MajorEmpire>().Last();
            City city = AIPlayerTests.FoundCity(game, ai);
            ArmyUnitTests.EndTurn(game);

            Construction extension = Assert.Single(ai.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(city).PendingConstructions);
            Assert.Equal("DistrictImprovement1", extension.ConstructibleElement.Name.ToString());
            Assert.Contains(city.Districts, district => game.GetService<IWorldPositionningService>().GetDistance(district.WorldPosition, extension.WorldPosition) == 1);
            global::AIScheduler scheduler = ((global::GameServer)((global::Session)Services.GetService<ISessionService>().Session).GameServer).AIScheduler;
            global::AIPlayer.PlayerState playerState;
            Assert.True(scheduler.TryGetMajorEmpireAIState(human, out playerState));
            Assert.Equal(global::AIPlayer.PlayerState.Silent, playerState);
            Assert.True(scheduler.TryGetMajorEmpireAIState(ai, out playerState));
            Assert.Equal(global::AIPlayer.PlayerState.Active, playerState);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The minor empires' AI (threat level, deployment step, unit production) runs each turn: its unit
        /// production layer queues synchronous jobs that post a roaming army next to a village and a unit into a
        /// village's garrison, both of the villagers' design. The roaming layer's commander gives the army its roaming
        /// mission (MinorRoaming: the army mission MinorFactionRoaming), so it moves from turn to turn; a major empire's
        /// army that stands beside it becomes its target (MinorAttackArmy: AttackArmy), and the army attacks it.
        /// </summary>
        [Fact]
        public void TheMinorEmpiresAIProducesRoamingArmiesAndVillageGarrisons()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            List<global::MinorEmpire> minorEmpires = game.Empires.OfType<global::MinorEmpire>().Where(minorEmpire => minorEmpire.GetAgency<BarbarianCouncil>().Villages.Count > 0).ToList();
            for (int turn = 0; turn < 4; turn++)
            {
                ArmyUnitTests.EndTurn(game);
            }

            Assert.Contains(minorEmpires, minorEmpire => minorEmpire.GetAgency<DepartmentOfDefense>().Armies.Any(army => army.StandardUnits.All(unit => unit.UnitDesign.Name == "UnitDesignVillager")));
            Assert.Contains(minorEmpires, minorEmpire => minorEmpire.GetAgency<BarbarianCouncil>().Villages.Any(village => village.StandardUnits.Count > 0));

            IAIDataRepositoryAIHelper aiData = global::AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
            Army roaming = minorEmpires.SelectMany(minorEmpire => minorEmpire.GetAgency<DepartmentOfDefense>().Armies).FirstOrDefault(army => aiData.GetAIData<AIData_Army>(army.GUID).CommanderMission is AICommanderMission_RoamingDefault);
            Assert.NotNull(roaming);
            WorldPosition start = roaming.WorldPosition;
            for (int turn = 0; turn < 4 && roaming.WorldPosition == start; turn++)
            {
                ArmyUnitTests.EndTurn(game);
            }

            Assert.NotEqual(start, roaming.WorldPosition);
            global::MajorEmpire human = game.Empires.OfType<global::MajorEmpire>().First();
            WorldPosition beside = Enumerable.Range(0, 6).Select(direction => game.GetService<IWorldPositionningService>().GetNeighbourTile(roaming.WorldPosition, (WorldOrientation)direction)).First(tile => DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(tile, PathfindingMovementCapacity.Ground));
            Assert.True(ArmyUnitTests.Post(human.PlayerControllers.Server, new OrderSpawnArmy(human.Index, beside, "UnitDesignSoldier")));
            Army intruder = human.GetAgency<DepartmentOfDefense>().Armies.Last();
            IEncounterRepositoryService encounters = game.GetService<IEncounterRepositoryService>();
            List<IGarrison> joined = new List<IGarrison>();
            encounters.EncounterRepositoryChange += (sender, e) => encounters.Where(encounter => encounter.GUID == e.EncounterGUID).ToList().ForEach(encounter => encounter.ContenderCollectionChange += (s, args) => joined.Add(encounter.Contenders.Last().Garrison));
            for (int turn = 0; turn < 6 && joined.Count < 2; turn++)
            {
                ArmyUnitTests.EndTurn(game);
            }

            Assert.Equal(new IGarrison[] { roaming, intruder }, joined.Take(2));
            EngineLoop.Reset();
        }

        /// <summary>
        /// The save archive holds the AI (the AI helpers' data, each AI player's blackboard messages and its
        /// entities' layers); a game loaded from it reads them back before its first AI turn: a minor empire's unit
        /// production timer goes on from its saved value and a blackboard message keeps its ID and content.
        /// </summary>
        [Fact]
        public void TheAIsLayersAndBlackboardAreSavedWithTheGameAndReadBackOnLoad()
        {
            EngineLoop.Reset();
            string autosave = Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, "%AutoSaveFileName.zip");
            string copy = Path.Combine(Path.GetTempPath(), "AIPlayerTests-" + Guid.NewGuid().ToString("N") + ".zip");
            File.Delete(autosave);
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            int regionIndex = game.World.Regions.First(region => region.MinorEmpire != null).Index;
            global::AIEntity_MinorEmpire aiEntity;
            Assert.True(AIPlayerTests.Scheduler().TryGetMinorEmpireAIEntity(game.World.Regions[regionIndex], out aiEntity));
            aiEntity.GetLayer<global::AILayer_UnitProduction>().TurnUntilNextArmy = 50;
            ulong messageID = aiEntity.AIPlayer.Blackboard.AddMessage(new global::CommanderMessage { RegionIndex = regionIndex });
            ArmyUnitTests.EndTurn(game);
            File.Copy(autosave, copy);

            EngineLoop.Reset();
            global::Game loaded = SaveTests.Load(copy);
            Assert.True(AIPlayerTests.Scheduler().TryGetMinorEmpireAIEntity(loaded.World.Regions[regionIndex], out aiEntity));
            Assert.Equal(49, aiEntity.GetLayer<global::AILayer_UnitProduction>().TurnUntilNextArmy);
            global::CommanderMessage message = Assert.IsType<global::CommanderMessage>(aiEntity.AIPlayer.Blackboard.GetMessage(messageID));
            Assert.Equal(regionIndex, message.RegionIndex);
            EngineLoop.Reset();
            File.Delete(copy);
        }

        /// <summary>
        /// Each AI turn the AI empire's AMAS run: the resource AMAS gives its city a population split (which the
        /// population layer assigns through the AI player controller) and production weights, and the empire its
        /// research weights; the diplomacy AMAS scores the relation with the other empire. The AI's city proxy (the
        /// positions it scores) costs the empire nothing: its money is its city's.
        /// </summary>
        [Fact]
        public void TheResourceAmasSplitsACitysPopulationAndTheDiplomacyAmasScoresTheRelations()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::MajorEmpire human = game.Empires.OfType<global::MajorEmpire>().First();
            global::MajorEmpire ai = game.Empires.OfType<global::MajorEmpire>().Last();
            City city = AIPlayerTests.FoundCity(game, ai);
            ArmyUnitTests.EndTurn(game);

            global::AIPlayer_MajorEmpire aiPlayer = AIPlayerTests.Player(ai);
            global::AmasCityDataMessage cityData = aiPlayer.Blackboard.GetMessages<global::AmasCityDataMessage>(global::BlackboardLayerID.City, match => match.CityGuid == city.GUID).Single();
            Assert.Equal(city.GetPropertyValue(SimulationProperties.Population), cityData.PopulationRepartitions.Sum());
            Assert.Equal(cityData.PopulationRepartitions, global::AILayer_AmasCity.PopulationAgentNames.Select(name => city.GetPropertyValue(name)).ToArray());
            float[] researchWeights = aiPlayer.Blackboard.GetMessages<global::AmasEmpireDataMessage>(global::BlackboardLayerID.Empire).Single().ResearchWeights;
            Assert.All(cityData.ProductionWeights.Concat(researchWeights), weight => Assert.InRange(weight, 0f, 1f));
            Assert.Equal(city.GetPropertyValue(SimulationProperties.NetEmpireMoney), ai.GetPropertyValue(SimulationProperties.NetEmpireMoney));
            Cyrotor.Unity.AI.Amas.Agent score = aiPlayer.GetEntity<global::AIEntity_Amas>().GetLayer<global::AILayer_DiplomacyAmas>().GetAgentGroupForEmpire(human).GetAgent("DiplomaticRelationScore");
            Assert.Equal(ai.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(human).Score, score.Value);

            // A city with no agent group (as the city layer allows) adds 0 to the city-read research weights.
            aiPlayer.GetEntity<global::AIEntity_Amas>().GetLayer<global::AILayer_ResourceAmas>().Amas.RemoveChild(city);
            ArmyUnitTests.EndTurn(game);
            Assert.Equal(new float[] { 0f, 0f }, aiPlayer.Blackboard.GetMessages<global::AmasEmpireDataMessage>(global::BlackboardLayerID.Empire).Single().ResearchWeights.Take(2));
            EngineLoop.Reset();
        }

        /// <summary>
        /// Each AI turn ends with its blackboard's: a cancelled message is gone after the AI's next turn, one whose
        /// time-out no layer resets is gone once it has counted down, and the city data message, whose AMAS layer resets
        /// its time-out each pass, stays.
        /// </summary>
        [Fact]
        public void ACancelledBlackboardMessageIsGoneAfterTheNextAITurnAndARefreshedOneStays()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::MajorEmpire ai = game.Empires.OfType<global::MajorEmpire>().Last();
            City city = AIPlayerTests.FoundCity(game, ai);
            global::Blackboard blackboard = AIPlayerTests.Player(ai).Blackboard;
            global::BlackboardMessage cancelled = new global::BlackboardMessage(global::BlackboardLayerID.Empire);
            ulong lapsing = blackboard.AddMessage(new global::BlackboardMessage(global::BlackboardLayerID.Empire) { TimeOut = 1 });
            blackboard.AddMessage(cancelled);
            Assert.True(blackboard.CancelMessage(cancelled));
            ArmyUnitTests.EndTurn(game);

            Assert.Null(blackboard.GetMessage(cancelled.ID));
            Assert.NotNull(blackboard.GetMessage(lapsing));
            global::AmasCityDataMessage cityData = blackboard.GetMessages<global::AmasCityDataMessage>(global::BlackboardLayerID.City, match => match.CityGuid == city.GUID).Single();
            ArmyUnitTests.EndTurn(game);
            ArmyUnitTests.EndTurn(game);
            Assert.Null(blackboard.GetMessage(lapsing));
            Assert.Same(cityData, blackboard.GetMessage(cityData.ID));
            EngineLoop.Reset();
        }

        /// <summary>
        /// A new game has the lesser (quest) empire, of the quest faction that the lobby does not offer, whose AI
        /// player runs the encounter and quest-manager layers. An objective posted for its army, as a quest's action
        /// would (OrderUpdateArmyObjective), makes a quest commander whose mission (Quest, Offense, Army:
        /// QuestAttackArmy) moves the army toward the targeted army, also once the game is saved and loaded; an
        /// objective for an army of another empire, or one without a target, is refused.
        /// </summary>
        [Fact]
        public void TheLesserEmpiresQuestCommanderMovesItsArmyTowardItsTargetAndAnotherEmpiresArmyIsRefused()
        {
            EngineLoop.Reset();
            string autosave = Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, "%AutoSaveFileName.zip");
            string copy = Path.Combine(Path.GetTempPath(), "AIPlayerTests-" + Guid.NewGuid().ToString("N") + ".zip");
            File.Delete(autosave);
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::LesserEmpire lesser = Assert.Single(game.Empires.OfType<global::LesserEmpire>(), empire => !(empire is global::MinorEmpire));
            Assert.False(lesser.Faction.IsStandard);
            global::AIEntity_LesserEmpire aiEntity = AIPlayerTests.LesserEntity();
            Assert.Equal(global::AIPlayer.PlayerState.Active, aiEntity.AIPlayer.AIState);
            Assert.NotNull(aiEntity.GetLayer<global::AILayer_Encounter>());
            Army target = game.Empires.OfType<global::MajorEmpire>().First().GetAgency<DepartmentOfDefense>().Armies.First();
            Assert.True(ArmyUnitTests.Post(lesser.PlayerControllers.Server, new OrderSpawnArmy(lesser.Index, ArmyUnitTests.FindReachable(game, target, 14, 16), "UnitDesignSoldier")));
            Army army = lesser.GetAgency<DepartmentOfDefense>().Armies.Single();
            global::QuestArmyObjective objective = new global::QuestArmyObjective { BehaviourName = "Offense", TargetGUID = target.GUID, TargetPosition = target.WorldPosition };
            Assert.True(ArmyUnitTests.Post(lesser.PlayerControllers.Server, new OrderUpdateArmyObjective(lesser.Index, army.GUID, objective)));
            global::AICommander_Quest commander = Assert.IsType<global::AICommander_Quest>(Assert.Single(aiEntity.GetLayer<global::AILayer_QuestManager>().AICommanders));
            Assert.Same(army, commander.Army);
            Assert.Equal(target.WorldPosition, commander.Objective.TargetPosition);
            Assert.IsType<AICommanderMission_QuestAttackArmy>(Assert.Single(commander.Missions));
            int distance = AIPlayerTests.Distance(game, army, target);
            ArmyUnitTests.EndTurn(game);
            Assert.InRange(AIPlayerTests.Distance(game, army, target), 1, distance - 1);
            Army other = game.Empires.OfType<global::MajorEmpire>().Last().GetAgency<DepartmentOfDefense>().Armies.First();
            Assert.False(ArmyUnitTests.Post(lesser.PlayerControllers.Server, new OrderUpdateArmyObjective(lesser.Index, other.GUID, objective)));
            Assert.False(ArmyUnitTests.Post(lesser.PlayerControllers.Server, new OrderUpdateArmyObjective(lesser.Index, army.GUID, new global::QuestArmyObjective { BehaviourName = "Offense" })));
            Assert.Single(aiEntity.GetLayer<global::AILayer_QuestManager>().AICommanders);
            File.Copy(autosave, copy);

            EngineLoop.Reset();
            global::Game loaded = SaveTests.Load(copy);
            army = Assert.IsType<global::LesserEmpire>(loaded.Empires[lesser.Index]).GetAgency<DepartmentOfDefense>().Armies.Single();
            target = loaded.Empires.OfType<global::MajorEmpire>().First().GetAgency<DepartmentOfDefense>().Armies.First();
            Assert.Same(army, Assert.IsType<global::AICommander_Quest>(Assert.Single(AIPlayerTests.LesserEntity().GetLayer<global::AILayer_QuestManager>().AICommanders)).Army);
            distance = AIPlayerTests.Distance(loaded, army, target);
            ArmyUnitTests.EndTurn(loaded);
            ArmyUnitTests.EndTurn(loaded);
            Assert.InRange(AIPlayerTests.Distance(loaded, army, target), 1, distance - 1);
            EngineLoop.Reset();
            File.Delete(copy);
        }

        private static int Distance(global::Game game, Army army, Army target)
        {
            return game.GetService<IWorldPositionningService>().GetDistance(army.WorldPosition, target.WorldPosition);
        }

        private static global::AIEntity_LesserEmpire LesserEntity()
        {
            List<global::AIPlayer> aiPlayers = (List<global::AIPlayer>)typeof(global::AIScheduler).GetField("aiPlayers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AIPlayerTests.Scheduler());
            return aiPlayers.OfType<global::AIPlayer_LesserEmpire>().Single().GetEntity<global::AIEntity_LesserEmpire>();
        }

        /// <summary>
        /// The AI empire founds a city with a settler through its AI player controller.
        /// </summary>
        private static City FoundCity(global::Game game, global::MajorEmpire ai)
        {
            Army settler = EmpireCityTests.SpawnSettler(game, ai, game.World.SpawnLocations[1]);
            Ticket ticket;
            Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionColonization").Execute(settler, ai.PlayerControllers.AI, out ticket, null);
            EmpireCityTests.WaitFor(ticket);
            Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
            return ai.GetAgency<DepartmentOfTheInterior>().Cities.Single();
        }

        private static global::AIScheduler Scheduler()
        {
            return ((global::GameServer)((global::Session)Services.GetService<ISessionService>().Session).GameServer).AIScheduler;
        }

        /// <summary>
        /// With every slot AI, each empire founds its first city with its starting settler (colonization mission,
        /// ColonizeAt), queues a research through its research layer, builds units in its city (unit requests that its
        /// production layer queues), gathers a soldier out of the garrison into an army (a regroup commander) that an
        /// exploration mission moves (ExploreAt), and builds a settler that founds its second city (in another region
        /// when an other empire colonized its first target: its pacification commander of that region ends).
        /// </summary>
        [Fact]
        public void EveryAIEmpireResearchesBuildsExploresAndFoundsASecondCity()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main", true);
            List<global::MajorEmpire> empires = game.Empires.OfType<global::MajorEmpire>().ToList();
            IAIDataRepositoryAIHelper aiData = global::AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
            Dictionary<GameEntityGUID, WorldPosition> explorers = new Dictionary<GameEntityGUID, WorldPosition>();
            HashSet<global::Empire> explored = new HashSet<global::Empire>();
            for (int turn = 0; turn < 20 && empires.Any(empire => empire.GetAgency<DepartmentOfTheInterior>().Cities.Count < 2); turn++)
            {
                ArmyUnitTests.EndTurn(game);
                foreach (Army army in empires.SelectMany(empire => empire.GetAgency<DepartmentOfDefense>().Armies))
                {
                    if (explorers.ContainsKey(army.GUID) && explorers[army.GUID] != army.WorldPosition)
                    {
                        explored.Add(army.Empire);
                    }
                    else if (!explorers.ContainsKey(army.GUID) && aiData.GetAIData<AIData_Army>(army.GUID).CommanderMission is AICommanderMission_ExplorationDefault)
                    {
                        explorers.Add(army.GUID, army.WorldPosition);
                    }
                }
            }

            foreach (global::MajorEmpire empire in empires)
            {
                Assert.Equal(2, empire.GetAgency<DepartmentOfTheInterior>().Cities.Count);
                Assert.Contains(empire, explored);
                Assert.Contains(Databases.GetDatabase<ConstructibleElement>(false).GetValues().OfType<TechnologyDefinition>(), technology => empire.GetAgency<DepartmentOfScience>().GetTechnologyState(technology) != DepartmentOfScience.ConstructibleElement.State.NotResearched);
            }

            EngineLoop.Reset();
        }

        /// <summary>
        /// A war commander creates its siege mission by category (War, Offense, City: BesiegeCityDefault); the mission
        /// binds an army, whose army mission (BesiegeCity) moves it beside the enemy city and lays the siege. An exploration
        /// mission whose army cannot reach its target (the ocean region) fails with PathNotFound.
        /// </summary>
        [Fact]
        public void ASiegeMissionMovesItsArmyToLaySiegeAndAnUnreachableTargetFailsTheMission()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main", true);
            global::MajorEmpire empire = game.Empires.OfType<global::MajorEmpire>().First();
            global::MajorEmpire enemy = game.Empires.OfType<global::MajorEmpire>().Last();
            ArmyUnitTests.EndTurn(game);
            ArmyUnitTests.EndTurn(game);
            City target = enemy.GetAgency<DepartmentOfTheInterior>().Cities.Single();
            AICommander_OffensiveWar commander = new AICommander_OffensiveWar { AIPlayer = AIPlayerTests.Player(empire), Empire = empire, Enemy = enemy };
            commander.Initialize();
            Cyrotor.Tags tags = new Cyrotor.Tags();
            tags.ParseTags("War,Offense,City");
            AICommanderMission_BesiegeCityDefault siege = Assert.IsType<AICommanderMission_BesiegeCityDefault>(commander.PopulationFirstMissionFromCategory(tags, target));
            siege.SetArmy(AIPlayerTests.SpawnSoldier(empire));
            for (int turn = 0; turn < 10 && target.BesiegingEmpire != empire; turn++)
            {
                ArmyUnitTests.EndTurn(game);
            }

            Assert.Equal(empire, target.BesiegingEmpire);
            Assert.Equal(AICommanderMission.AICommanderMissionCompletion.Running, siege.Completion);

            AICommander_Exploration explorer = new AICommander_Exploration { AIPlayer = commander.AIPlayer, Empire = empire, RegionTarget = game.World.Regions[0] };
            explorer.Initialize();
            explorer.PopulateMission();
            AICommanderMission mission = explorer.Missions.Single();
            Army army = AIPlayerTests.SpawnSoldier(empire);
            mission.SetArmy(army);
            for (int tick = 0; tick < 5 && mission.Completion != AICommanderMission.AICommanderMissionCompletion.Fail; tick++)
            {
                mission.Tick();
            }

            Assert.Equal(AICommanderMission.AICommanderMissionCompletion.Fail, mission.Completion);
            Assert.Equal(AIArmyMission.AIArmyMissionErrorCode.PathNotFound, global::AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>().GetAIData<AIData_Army>(army.GUID).ArmyMission.ErrorCode);
            EngineLoop.Reset();
        }

        /// <summary>
        /// An AI army's lock on a human army (OrderLockTarget) locks it, its unlock unlocks it, and the human empire
        /// cannot lock on the AI army's behalf. The AI army sent to attack the human army (OrderGoToAndAttack, as the AI's
        /// GotoAndAttack action posts it, with its path to the tile beside) walks there and attacks: the encounter starts.
        /// </summary>
        [Fact]
        public void AnAIArmysGoToAndAttackOnAHumanArmyEndsInAnEncounterAndItsLockTargetLocksThenUnlocks()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire human = (global::Empire)playerController.Empire;
            global::MajorEmpire ai = game.Empires.OfType<global::MajorEmpire>().First(empire => empire != human);
            Army target = human.GetAgency<DepartmentOfDefense>().Armies.Single();
            System.Func<WorldPosition, bool> spawnable = tile => DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(tile, PathfindingMovementCapacity.Ground);
            WorldPosition spawn = ArmyUnitTests.FindReachable(game, target, 4, 4, spawnable);
            Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.Server, new OrderSpawnArmy(ai.Index, spawn, "UnitDesignSoldier")));
            Army army = ai.GetAgency<DepartmentOfDefense>().Armies.Last();

            Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.AI, new OrderLockTarget(ai.Index, army.GUID, target.GUID, true)));
            Assert.True(target.IsLocked);
            Assert.False(ArmyUnitTests.Post(playerController, new OrderLockTarget(human.Index, army.GUID, target.GUID, false)));
            Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.AI, new OrderLockTarget(ai.Index, army.GUID, target.GUID, false)));
            Assert.False(target.IsLocked);

            WorldPosition beside = ArmyUnitTests.FindReachable(game, target, 2, 2, tile => spawnable(tile) && game.GetService<IWorldPositionningService>().GetDistance(tile, spawn) > 1);
            PathfindingResult result = game.GetService<IPathfindingService>().FindPath(army, spawn, beside, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies, null);
            WorldPath path = new WorldPath();
            path.Build(army, result, result.CompletPathLength + 1);
            Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.AI, new OrderGoToAndAttack(ai.Index, army.GUID, target.GUID, path)));
            for (int frame = 0; frame < 200 && !target.IsInEncounter; frame++)
            {
                EngineLoop.Update();
            }

            Assert.Equal(beside, army.WorldPosition);
            Assert.True(army.IsInEncounter && target.IsInEncounter);
            EngineLoop.Reset();
        }

        /// <summary>
        /// A human and an AI that have met (an AI soldier in sight of the human's settler and first city) are in ColdWar; the AI's
        /// diplomacy layer prepares war with its war layer and, once that is ready, proposes to the human a contract with
        /// the ColdWarToWar term. The human signs it as its notification panel's accept button does: the relation is War
        /// on both sides, and the AI's next turn engages the war.
        /// </summary>
        [Fact]
        public void TheAIProposesWarToAHumanItHasMetOnceReady_SignedItEngagesTheWar()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire human = (global::Empire)playerController.Empire;
            global::MajorEmpire ai = game.Empires.OfType<global::MajorEmpire>().First(empire => empire != human);
            WorldPosition sight = ArmyUnitTests.FindReachable(game, human.GetAgency<DepartmentOfDefense>().Armies.Single(), 2, 2, tile => DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(tile, PathfindingMovementCapacity.Ground));
            Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.Server, new OrderSpawnArmy(ai.Index, sight, "UnitDesignSoldier")));
            EmpireCityTests.FoundCity(game, playerController);
            IDiplomacyService diplomacy = game.GetService<IDiplomacyService>();
            DiplomaticContract contract = null;
            for (int turn = 0; turn < 30 && (contract == null || contract.State != DiplomaticContractState.Proposed); turn++)
            {
                ArmyUnitTests.EndTurn(game);
                diplomacy.TryGetActiveDiplomaticContract(ai, human, out contract);
            }

            global::AILayer_War war = AIPlayerTests.Player(ai).GetEntity<global::AIEntity_Empire>().GetLayer<global::AILayer_War>();
            Assert.True(war.GetWarStatusWithEmpire(human.Index, global::AILayer_War.WarStatusType.Ready));
            Assert.Equal(DiplomaticContractState.Proposed, contract.State);
            Assert.Same(human, contract.EmpireWhichReceives);
            Assert.Equal("ColdWarToWar", (string)Assert.Single(contract.Terms).Definition.Name);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Signed)));
            Assert.Equal(DiplomaticRelationState.Names.War, human.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(ai).State.Name);
            Assert.Equal(DiplomaticRelationState.Names.War, ai.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(human).State.Name);
            ArmyUnitTests.EndTurn(game);
            Assert.True(war.GetWarStatusWithEmpire(human.Index, global::AILayer_War.WarStatusType.Engaged));
            EngineLoop.Reset();
        }

        internal static global::AIPlayer_MajorEmpire Player(global::MajorEmpire empire)
        {
            return ((Dictionary<global::MajorEmpire, global::AIPlayer_MajorEmpire>)typeof(global::AIScheduler).GetField("majorEmpirePlayers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AIPlayerTests.Scheduler()))[empire];
        }

        /// <summary>
        /// A soldier army of the empire spawned beside its first city.
        /// </summary>
        private static Army SpawnSoldier(global::MajorEmpire empire)
        {
            City city = empire.GetAgency<DepartmentOfTheInterior>().Cities.First();
            WorldPosition spawn = city.Districts.Select(match => match.WorldPosition).First(position => DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(position, PathfindingMovementCapacity.Ground));
            Assert.True(ArmyUnitTests.Post(empire.PlayerControllers.Server, new OrderSpawnArmy(empire.Index, spawn, "UnitDesignSoldier")));
            return empire.GetAgency<DepartmentOfDefense>().Armies.Last(army => army.WorldPosition == spawn);
        }
    }
}