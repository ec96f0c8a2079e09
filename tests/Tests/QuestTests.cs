using System.Collections.Generic;
using System.Linq;
using Cyrotor.Query.Xml;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Quests (C11) in a game started as the Player starts it; the queries that quest variable definitions run.
    /// </summary>
    [Collection("Engine")]
    public class QuestTests
    {
        /// <summary>
        /// C11: the data's settle quest waits for its prerequisite (a technology); once the empire has researched it, the
        /// quest manager begins the quest at the next turn's start and its step is in progress; when the empire founds a
        /// city the step completes, its rewards (money, a hero, an item's blueprint) are given and the journal files the quest as
        /// completed; its completion triggers the side quest QuestSettleLost, which fails (EventQuestFailed) and is filed as
        /// failed; the turns go on.
        /// </summary>
        [Fact]
        public void C11_AQuestBeginsAtTheTurnStartItsStepAdvancesOnAGameEventAndItsRewardIsGiven()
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
