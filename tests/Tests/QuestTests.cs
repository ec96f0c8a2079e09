using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cyrotor.Query.Xml;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Quests in a game started as the Player starts it; the queries that quest variable definitions run.
    /// </summary>
    [Collection("Engine")]
    public class QuestTests
    {
        /// <summary>
        /// The data's settle quest waits for its prerequisite (a technology); once the empire has researched it, the
        /// quest manager begins the quest at the next turn's start and its step is in progress; when the empire founds a
        /// city the step completes, its rewards (money, a hero, an item's blueprint) are given and the journal files the quest as
        /// completed; its completion triggers the side quest QuestSettleLost, which fails (EventQuestFailed) and is filed as
        /// failed; the turns go on.
        /// </summary>
        [Fact]
        public void AQuestBeginsAtTheTurnStartItsStepAdvancesOnAGameEventAndItsRewardIsGiven()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            IQuestManagementService quests = game.GetService<IQuestManagementService>();
            QuestJournal journal = empire.GetAgency<DepartmentOfInternalAffairs>().QuestJournal;
            Assert.False(quests.IsQuestRunningForEmpire("QuestSettle", empire));

            DepartmentOfScience.ConstructibleElement technology;
            Assert.True(DepartmentOfScience.TryGetTechnology("TechnologyDefinitionPopulationSacrifice", out technology));
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireResearch, 30f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueResearch(empire.Index, technology)));
            ArmyUnitTests.EndTurn(game);
            Assert.True(quests.IsQuestRunningForEmpire("QuestSettle", empire));
            Quest quest = Assert.Single(journal.Read(QuestState.InProgress));
            Assert.Equal(QuestState.InProgress, quest.StepStates[0]);
            List<Event> events = new List<Event>();
            Services.GetService<IEventService>().EventRaise += (sender, e) => events.Add(e.RaisedEvent);

            EmpireCityTests.FoundCity(game, playerController);
            for (int frame = 0; frame < 200 && !events.OfType<EventQuestFailed>().Any(); frame++)
            {
                EngineLoop.Update();
            }

            Assert.Same(quest, Assert.Single(journal.Read(QuestState.Completed)));
            Assert.Equal(QuestState.Completed, quest.StepStates[0]);
            Assert.Equal(50f, EmpireCityTests.Money(empire.GetAgency<DepartmentOfTheTreasury>(), empire));
            Assert.Empty(journal.Read(QuestState.InProgress));
            Assert.Equal("QuestSettleLost", (string)Assert.Single(journal.Read(QuestState.Failed)).QuestDefinition.Name);
            int turn = game.Turn;
            ArmyUnitTests.EndTurn(game);
            Assert.Equal(turn + 1, game.Turn);
            // The hero reward is an order (OrderGenerateHero) processed a few frames after the step completes.
            Assert.Equal("UnitProfileHeroCommander", (string)Assert.Single(empire.GetAgency<DepartmentOfEducation>().Heroes).UnitDesign.Name);
            Assert.True(DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, Databases.GetDatabase<ItemDefinition>(false).GetValue("ItemScythe")));
            EngineLoop.Reset();
        }

        /// <summary>
        /// A quest whose tree holds a DestroyArmy action, begun by the quest manager (its nodes initialized: the action
        /// finds the game's lesser empire), runs at the next event; the action posts OrderDestroyArmy through that empire's
        /// server controller for the army whose GUID its variable holds (here the lesser empire's army, its GUID stored as a
        /// quest step that spawned it would); the army and its units leave the game as a defeated army does, the quest
        /// completes and the turns go on. The same order again names no army and is refused.
        /// </summary>
        [Fact]
        public void AQuestsDestroyArmyActionDestroysTheNamedArmy()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::Empire empire = (global::Empire)game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
            IGameEntityRepositoryService repository = game.GetService<IGameEntityRepositoryService>();
            global::LesserEmpire lesser = game.Empires.OfType<global::LesserEmpire>().Single(other => !(other is global::MinorEmpire));
            WorldPosition spawn = game.World.SpawnLocations[empire.Index];
            WorldPosition beside = Enumerable.Range(0, 6).Select(direction => game.GetService<IWorldPositionningService>().GetNeighbourTile(spawn, (WorldOrientation)direction)).First(tile => DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(tile, PathfindingMovementCapacity.Ground));
            Assert.True(ArmyUnitTests.Post(lesser.PlayerControllers.Server, new OrderSpawnArmy(lesser.Index, beside, "UnitDesignSoldier")));
            Army army = lesser.GetAgency<DepartmentOfDefense>().Armies.Single();
            Unit unit = army.StandardUnits.Single();

            global::QuestManager quests = (global::QuestManager)game.GetService<IQuestManagementService>();
            QuestDefinition definition = new QuestDefinition { XmlSerializableName = "QuestDestroyArmy", Steps = new QuestStep[0], Root = new QuestBehaviourTreeNode_Action_DestroyArmy { ArmyGUIDVarName = "QuestArmy" } };
            Assert.True(quests.TryBeginQuest(definition, empire));
            QuestBehaviour behaviour = ((Dictionary<ulong, QuestBehaviour>)typeof(global::QuestManager).GetField("questBehaviours", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(quests)).Values.Single();
            behaviour.QuestVariables.Add(new QuestVariable("QuestArmy", (ulong)army.GUID));
            QuestJournal journal = empire.GetAgency<DepartmentOfInternalAffairs>().QuestJournal;
            for (int frame = 0; frame < 200 && (lesser.GetAgency<DepartmentOfDefense>().Armies.Count > 0 || !journal.Read(QuestState.Completed).Any()); frame++)
            {
                EngineLoop.Update();
            }

            IGameEntity entity;
            Assert.Empty(lesser.GetAgency<DepartmentOfDefense>().Armies);
            Assert.False(repository.TryGetValue(army.GUID, out entity));
            Assert.False(repository.TryGetValue(unit.GUID, out entity));
            Assert.Equal("QuestDestroyArmy", (string)Assert.Single(journal.Read(QuestState.Completed)).QuestDefinition.Name);
            global::Empire questEmpire = ((QuestBehaviourTreeNode_Action_DestroyArmy)behaviour.Root).QuestEmpire;
            Ticket refused;
            questEmpire.PlayerControllers.Server.PostOrder(new OrderDestroyArmy(questEmpire.Index, army.GUID), out refused);
            EmpireCityTests.WaitFor(refused);
            Assert.Equal(PostOrderResponse.PreprocessHasFailed, refused.PostOrderResponse);
            int turn = game.Turn;
            ArmyUnitTests.EndTurn(game);
            Assert.Equal(turn + 1, game.Turn);
            EngineLoop.Reset();
        }

        /// <summary>
        /// Quests whose trees wait on a city's capture, a village's pacification and destruction and a hero's skill move
        /// on when that happens in the game, each event raised once: the city given to the other empire (EventSwapCity)
        /// completes the other's capture quest while its old owner's waits on; a bribe (EventVillagePacified), the village's
        /// improvement destroyed (EventVillageDestroyed) and the skill unlocked (EventUnitSkillUnlocked) complete theirs.
        /// </summary>
        [Fact]
        public void QuestsWaitingOnACaptureAVillageOrASkillMoveOnWhenItHappens()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            global::Empire other = game.Empires.OfType<MajorEmpire>().First(major => major != empire);
            List<Event> events = new List<Event>();
            Services.GetService<IEventService>().EventRaise += (sender, e) => events.Add(e.RaisedEvent);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderColonize(empire.Index, empire.GetAgency<DepartmentOfDefense>().Armies.Single().GUID, "ArmyActionColonization")));
            City city = empire.GetAgency<DepartmentOfTheInterior>().Cities.Single();
            Village village = game.World.Regions.Where(region => region.MinorEmpire != null).SelectMany(region => region.MinorEmpire.GetAgency<BarbarianCouncil>().Villages).First();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderGenerateHero(empire.Index)));
            Unit hero = empire.GetAgency<DepartmentOfEducation>().Heroes.Single();
            global::QuestManager quests = (global::QuestManager)game.GetService<IQuestManagementService>();
            System.Func<global::Empire, string, Cyrotor.Unity.AI.BehaviourTree.BehaviourTreeNode, bool> begin = (initiator, name, root) => quests.TryBeginQuest(new QuestDefinition { XmlSerializableName = name, Steps = new QuestStep[0], Root = root }, initiator);
            Assert.True(begin(empire, "QuestCapture", new QuestBehaviourTreeNode_Decorator_CaptureCity()) && begin(other, "QuestCapture", new QuestBehaviourTreeNode_Decorator_CaptureCity()));
            Assert.True(begin(empire, "QuestPacify", new QuestBehaviourTreeNode_Decorator_VillagesPacified { VillagesGUIDs = new[] { (ulong)village.GUID } }));
            Assert.True(begin(empire, "QuestDestroy", new QuestBehaviourTreeNode_Decorator_VillagesDestroyed { VillagesGUIDs = new[] { (ulong)village.GUID } }));
            Assert.True(begin(empire, "QuestSkill", new QuestBehaviourTreeNode_Decorator_UnitSkillUnlocked { SkillName = "UnitSkillCommander", SkillLevel = 0, TargetUnitGUID = (ulong)hero.GUID }));

            Assert.True(ArmyUnitTests.Post(playerController, new OrderSwapCityOwner(empire.Index, city.GUID, other.Index)));
            EventSwapCity swap = Assert.Single(events.OfType<EventSwapCity>());
            Assert.Equal(new[] { empire.Index, other.Index }, new[] { swap.OldOwnerEmpireIndex, swap.NewOwnerEmpireIndex });
            Assert.False(quests.IsQuestRunningForEmpire("QuestCapture", other));
            Assert.True(quests.IsQuestRunningForEmpire("QuestCapture", empire));
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, 10000f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderBribeVillage(empire.Index, village.WorldPosition)));
            Assert.Same(village, Assert.Single(events.OfType<EventVillagePacified>()).Village);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderDestroyPointOfInterestImprovement(empire.Index, village.PointOfInterest.GUID)));
            Assert.Same(village, Assert.Single(events.OfType<EventVillageDestroyed>()).Village);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderUnlockUnitSkillLevel(empire.Index, hero.GUID, "UnitSkillCommander", 0)));
            Assert.Single(events.OfType<EventUnitSkillUnlocked>());
            Assert.False(quests.IsQuestRunningForEmpire("QuestPacify", empire) || quests.IsQuestRunningForEmpire("QuestDestroy", empire) || quests.IsQuestRunningForEmpire("QuestSkill", empire));
            EngineLoop.Reset();
        }

        /// <summary>
        /// A quest of the AI empire whose tree holds, in sequence, a LockInteraction, a RemoveHero and an Elimination
        /// action runs at the next event: the parley is locked for the empire on a village, its hero leaves it, and the
        /// empire is out of play: EventEmpireEliminated is raised once, its notification names the empire, and its AI
        /// player is dead after its next turn. The unlock frees the village; the removed hero, an unknown interaction and
        /// an unknown empire are refused.
        /// </summary>
        [Fact]
        public void AQuestsActionsLockAnInteractionRemoveAHeroAndEliminateTheEmpire()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::MajorEmpire ai = game.Empires.OfType<global::MajorEmpire>().Last();
            PlayerController server = ai.PlayerControllers.Server;
            PointOfInterest village = game.World.Regions.Where(region => region.MinorEmpire != null).SelectMany(region => region.MinorEmpire.GetAgency<BarbarianCouncil>().Villages).First().PointOfInterest;
            Assert.True(ArmyUnitTests.Post(server, new OrderGenerateHero(ai.Index)));
            Unit hero = ai.GetAgency<DepartmentOfEducation>().Heroes.Single();
            List<Event> events = new List<Event>();
            Services.GetService<IEventService>().EventRaise += (sender, e) => events.Add(e.RaisedEvent);

            QuestBehaviourTreeNode_Action_LockInteraction lockInteraction = new QuestBehaviourTreeNode_Action_LockInteraction { InteractionName = "ArmyActionParley", Option = QuestBehaviourTreeNode_Action_LockInteraction.InteractionLockOption.Lock, TargetsGUID = new[] { (ulong)village.GUID } };
            QuestBehaviourTreeNode_Action_RemoveHero removeHero = new QuestBehaviourTreeNode_Action_RemoveHero { TargetUnitGUID = (ulong)hero.GUID };
            QuestDefinition definition = new QuestDefinition { XmlSerializableName = "QuestElimination", Steps = new QuestStep[0], Root = new BehaviourTreeNode_Sequence { Children = new BehaviourTreeNode[] { lockInteraction, removeHero, new QuestBehaviourTreeNode_Action_Elimination() } } };
            Assert.True(((global::QuestManager)game.GetService<IQuestManagementService>()).TryBeginQuest(definition, ai));
            for (int frame = 0; frame < 200 && !events.OfType<EventEmpireEliminated>().Any(); frame++)
            {
                EngineLoop.Update();
            }

            EngineLoop.Run(5);
            Assert.True(village.Interaction.IsLocked(ai.Index, "ArmyActionParley"));
            Assert.Empty(ai.GetAgency<DepartmentOfEducation>().Heroes);
            IGameEntity entity;
            Assert.False(game.GetService<IGameEntityRepositoryService>().TryGetValue(hero.GUID, out entity));
            Assert.True(ai.SimulationObject.Tags.Contains(global::Empire.TagEmpireEliminated));
            Assert.Same(ai, Assert.Single(events.OfType<EventEmpireEliminated>()).EliminatedEmpire);
            NotificationItem item = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<NotificationListPanel>().NotificationTable.GetComponentsInChildren<NotificationItem>().Single(listed => listed.GuiNotification is GuiNotificationEmpireDefeat);
            Assert.Equal(string.Format("{0} ({1}) is out of the game.", ai.LocalizedName, ai.Faction.LocalizedName), item.AgeTransform.AgeTooltip.Content);
            ArmyUnitTests.EndTurn(game);
            global::AIPlayer.PlayerState playerState;
            Assert.True(((global::GameServer)((global::Session)Services.GetService<Cyrotor.Unity.Session.ISessionService>().Session).GameServer).AIScheduler.TryGetMajorEmpireAIState(ai, out playerState));
            Assert.Equal(global::AIPlayer.PlayerState.Dead, playerState);

            Assert.True(ArmyUnitTests.Post(server, new OrderLockInteraction(ai.Index, lockInteraction.TargetsGUID, false, "ArmyActionParley")));
            Assert.False(village.Interaction.IsLocked(ai.Index, "ArmyActionParley"));
            Assert.False(ArmyUnitTests.Post(server, new OrderRemoveHero(ai.Index, hero.GUID)));
            Assert.False(ArmyUnitTests.Post(server, new OrderLockInteraction(ai.Index, lockInteraction.TargetsGUID, true, "Nothing")));
            Assert.False(ArmyUnitTests.Post(server, new OrderEliminateEmpire(game.Empires.Length)));
            EngineLoop.Reset();
        }

        /// <summary>
        /// A quest whose tree completes its first step and starts its second moves on to its next step:
        /// EventQuestStepChanged is raised once, from the completed step to the new one.
        /// </summary>
        [Fact]
        public void AQuestMovingToItsNextStepRaisesEventQuestStepChangedOnce()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::Empire empire = (global::Empire)game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
            QuestStep[] steps = { new QuestStep(), new QuestStep() };
            typeof(QuestStep).GetProperty("XmlSerializableName").SetValue(steps[0], "First");
            typeof(QuestStep).GetProperty("XmlSerializableName").SetValue(steps[1], "Second");
            QuestDefinition definition = new QuestDefinition { XmlSerializableName = "QuestTwoSteps", Steps = steps, Root = new Cyrotor.Unity.AI.BehaviourTree.BehaviourTreeNode_Sequence { Children = new Cyrotor.Unity.AI.BehaviourTree.BehaviourTreeNode[] { QuestTests.UpdateStep("First", QuestState.InProgress), QuestTests.UpdateStep("First", QuestState.Completed), QuestTests.UpdateStep("Second", QuestState.InProgress) } } };
            List<Event> events = new List<Event>();
            Services.GetService<IEventService>().EventRaise += (sender, e) => events.Add(e.RaisedEvent);
            Assert.True(((global::QuestManager)game.GetService<IQuestManagementService>()).TryBeginQuest(definition, empire));
            for (int frame = 0; frame < 200 && !events.OfType<EventQuestComplete>().Any(); frame++)
            {
                EngineLoop.Update();
            }

            EventQuestStepChanged changed = Assert.Single(events.OfType<EventQuestStepChanged>());
            Assert.Equal(new[] { 0, 1 }, new[] { changed.LastCompletedStep, changed.NewStep });
            EngineLoop.Reset();
        }

        [Fact]
        public void QuestVariableQuery_SelectsThroughCollectionsAndItsElementPicksOne()
        {
            Owner empire = new Owner { Cities = new List<Place> { new Place { LocalizedName = "Ardent" }, new Place { LocalizedName = "Brume" } } };
            Dictionary<string, object> variables = new Dictionary<string, object> { { "Empire", empire } };

            QuestVariableDefinition last = new QuestVariableDefinition { VarName = "Town", Query = new XmlQueryLast { XmlSerializableSource = "$Empire.Cities" } };
            object town = Assert.Single(last.Query.Execute(variables));
            Assert.Same(empire.Cities[1], town);

            QuestVariableDefinition limit = new QuestVariableDefinition { VarName = "Names", Query = new XmlQueryLimit { XmlSerializableSource = "Empire.Cities.$LocalizedName", Count = 1 } };
            Assert.Equal(new object[] { "Ardent" }, limit.Query.Execute(variables).ToArray());

            // A localization variable's source names another variable; its query reads that object's localized name.
            QuestLocalizationVariableDefinition localization = new QuestLocalizationVariableDefinition { LocalizationKey = "$TownName", XmlSerializableSource = "Town" };
            variables["Town"] = town;
            Assert.Equal(new object[] { "Brume" }, localization.Query.Execute(variables).ToArray());

            // An unknown name or a missing member selects nothing.
            Assert.Empty(new XmlQueryAny { XmlSerializableSource = "Nobody.Cities" }.Execute(variables));
            Assert.Empty(new XmlQuery { XmlSerializableSource = "Empire.Armies" }.Execute(variables));
            Assert.Contains(new XmlQueryAny { XmlSerializableSource = "Empire.Cities" }.Execute(variables).Single(), empire.Cities);
        }

        private static QuestBehaviourTreeNode_Action_UpdateStep UpdateStep(string stepName, QuestState state)
        {
            return new QuestBehaviourTreeNode_Action_UpdateStep { StepName = stepName, State = state };
        }

        public class Owner
        {
            public List<Place> Cities { get; set; }
        }

        public class Place
        {
            public string LocalizedName { get; set; }
        }
    }
}
