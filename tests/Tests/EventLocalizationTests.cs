using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of the event and localization services, found as the game finds them after the start. The start and the
    /// engine are static: tests that drive them share one collection, so none runs beside another.
    /// </summary>
    [Collection("Engine")]
    public class EventLocalizationTests
    {
        [Fact]
        public void Localize_KeyGivesItsTextThroughServiceAndAgeLocalizer()
        {
            ILocalizationService service = Start<ILocalizationService>();

            Assert.Equal("The game launches in 5...", service.Localize("%LobbyCountdownUpdate").ToString().Replace("$Seconds", "5"));
            Assert.Equal("Launch aborted.", AgeLocalizer.Instance.LocalizeString("%LobbyCountdownAborted"));
        }

        [Fact]
        public void Localize_UnknownKeyGivesTheKeyOrFallbackAndPlainTextStays()
        {
            ILocalizationService service = Start<ILocalizationService>();

            Assert.Equal("%NoSuchKey", AgeLocalizer.Instance.LocalizeString("%NoSuchKey"));
            Assert.Equal("Quicksave", service.Localize("%NoSuchKey", "Quicksave"));
            Assert.Equal("A plain text", service.Localize("A plain text", string.Empty));
            Assert.Equal("Launch aborted.", service.Localize("%LobbyCountdownAborted", "Aborted"));
        }

        [Fact]
        public void Notify_EventReachesEveryListenerInOrderBeforeItReturns()
        {
            IEventService service = Start<IEventService>();
            List<string> heard = new List<string>();
            EventHandler<EventRaiseEventArgs> first = (sender, e) => heard.Add("first " + ((EventBeginTurn)e.RaisedEvent).Turn);
            EventHandler<EventRaiseEventArgs> second = (sender, e) => heard.Add("second " + e.RaisedEvent.EventName);
            service.EventRaise += first;
            service.EventRaise += second;

            service.Notify(new EventBeginTurn(3));
            service.EventRaise -= first;
            service.EventRaise -= second;

            Assert.Equal(new[] { "first 3", "second EventBeginTurn" }, heard);
        }

        /// <summary>
        /// G7: researching the technology that reveals the deposits raises, for the researching empire,
        /// EventResourceTypeStrategicDiscovered once for Iron (and the luxury's event once for Silk); its notification
        /// lists the Iron deposit of the empire's city region.
        /// </summary>
        [Fact]
        public void G7_ResearchingTheRevealingTechnologyRaisesTheResourceDiscoveredEventsOnce()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            City city = EmpireCityTests.FoundCity(game, playerController);
            List<string> discovered = new List<string>();
            Services.GetService<IEventService>().EventRaise += (sender, e) =>
            {
                EventResourceDiscovered raised = e.RaisedEvent as EventResourceDiscovered;
                if (raised != null && raised.Empire == empire)
                {
                    discovered.Add(raised.EventName + " " + raised.ResourceDefinition.Name);
                }
            };

            DepartmentOfScience.ConstructibleElement technology;
            Assert.True(DepartmentOfScience.TryGetTechnology("TechnologyDefinitionMapActionParley", out technology));
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireResearch, 20f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueResearch(empire.Index, technology)));
            ArmyUnitTests.EndTurn(game);
            Assert.Equal(DepartmentOfScience.ConstructibleElement.State.Researched, empire.GetAgency<DepartmentOfScience>().GetTechnologyState(technology.Name));
            Assert.Equal(new[] { "EventResourceTypeStrategicDiscovered Iron", "EventResourceTypeLuxuryDiscovered Silk" }, discovered);
            GuiNotificationResourceDiscovered notification = ((GuiNotificationManager)Services.GetService<IGuiNotificationService>()).GuiNotifications.OfType<GuiNotificationResourceTypeStrategicDiscovered>().Single();
            Assert.Equal("Iron", notification.ResourcesByContext[city.GUID].Single().Name.ToString());
            EngineLoop.Reset();
        }

        /// <summary>
        /// Runs the start as the player does, then finds the service as the game does.
        /// </summary>
        private static TService Start<TService>() where TService : class
        {
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            EngineLoop.Run(10);
            return Services.GetService<TService>();
        }
    }
}
