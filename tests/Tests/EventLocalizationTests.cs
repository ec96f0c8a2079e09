using System;
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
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
