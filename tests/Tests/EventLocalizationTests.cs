/*
 * Boots the game and checks localization lookups, event delivery to listeners, and three game
 * flows that raise events and show notifications. The two localization tests and the listener test
 * go through Start, which resets the engine loop, adds a Bootloader to a new GameObject, runs ten
 * loop steps and then takes the service from the static Services registry. The three game tests
 * instead start a game through TurnLoopTests.StartNewGame, listen on IEventService.EventRaise,
 * post orders with ArmyUnitTests.Post and advance with EngineLoop.Run or ArmyUnitTests.EndTurn
 * before asserting. Each of those three resets the engine loop at its start and at its end, so a
 * test that failed before its final reset still leaves the next one a fresh loop.
 */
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
    /// The event and localization services, found as the game finds them after the start. The start and the
    /// engine are static: tests that drive them share one collection, so none runs beside another.
    /// </summary>
    [Collection("Engine")]
    public class EventLocalizationTests
    {
        [Fact]
        public void Localize_KeyGivesItsTextThroughServiceAndAgeLocalizer()
        {
            ILocalizationService service = Start<ILocalizationService>();

            // The service hands back text that still holds the "$Seconds" placeholder; only after
            // putting 5 in its place does it match the countdown line, so the test checks the
            // stored wording together with its placeholder.
            Assert.Equal("The game launches in 5...", service.Localize("%LobbyCountdownUpdate").ToString().Replace("$Seconds", "5"));
            // Once the start has run, the same text is reachable through the AgeLocalizer
            // singleton, without the service.
            Assert.Equal("Launch aborted.", AgeLocalizer.Instance.LocalizeString("%LobbyCountdownAborted"));
        }

        [Fact]
        public void Localize_UnknownKeyGivesTheKeyOrFallbackAndPlainTextStays()
        {
            ILocalizationService service = Start<ILocalizationService>();

            // A key missing from the table comes back unchanged from AgeLocalizer, percent sign
            // included.
            Assert.Equal("%NoSuchKey", AgeLocalizer.Instance.LocalizeString("%NoSuchKey"));
            // Through the service, a missing key gives the fallback it is passed rather than the
            // key.
            Assert.Equal("Quicksave", service.Localize("%NoSuchKey", "Quicksave"));
            // Text without the leading percent sign is kept as it is, even with an empty fallback.
            Assert.Equal("A plain text", service.Localize("A plain text", string.Empty));
            // A known key wins over the fallback.
            Assert.Equal("Launch aborted.", service.Localize("%LobbyCountdownAborted", "Aborted"));
        }

        [Fact]
        public void Notify_EventReachesEveryListenerInOrderBeforeItReturns()
        {
            IEventService service = Start<IEventService>();
            List<string> heard = new List<string>();
            // The cast holds only while every event raised to this listener is an EventBeginTurn;
            // the expected list shows that just the one notified event arrives.
            EventHandler<EventRaiseEventArgs> first = (sender, e) => heard.Add("first " + ((EventBeginTurn)e.RaisedEvent).Turn);
            EventHandler<EventRaiseEventArgs> second = (sender, e) => heard.Add("second " + e.RaisedEvent.EventName);
            // Listeners are attached in this order, and the expected list checks that they are
            // called in the same order.
            service.EventRaise += first;
            service.EventRaise += second;

            // Both entries are already in the list when Notify returns, so delivery happens during
            // the call and not on a later loop step.
            service.Notify(new EventBeginTurn(3));
            // The handlers are detached before the assertion, so they are off the service whether
            // or not it passes.
            service.EventRaise -= first;
            service.EventRaise -= second;

            // For an EventBeginTurn the EventName is its type name.
            Assert.Equal(new[] { "first 3", "second EventBeginTurn" }, heard);
        }

        /// <summary>
        /// Researching the technology that reveals the deposits raises, for the researching empire,
        /// EventResourceTypeStrategicDiscovered once for Iron (and the luxury's event once for Silk); its notification
        /// lists the Iron deposit of the empire's city region.
        /// </summary>
        [Fact]
        public void ResearchingTheRevealingTechnologyRaisesTheResourceDiscoveredEventsOnce()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            // The city gives the empire a region, whose Iron deposit the notification later lists
            // under the city's GUID.
            City city = EmpireCityTests.FoundCity(game, playerController);
            List<string> discovered = new List<string>();
            // The handler keeps only discoveries for this empire, so the same events raised for
            // other empires do not land in the list.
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
            // The 20 research put in the empire's stock lets the technology finish within the
            // single end of turn that follows, as the Researched assertion checks.
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireResearch, 20f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueResearch(empire.Index, technology)));
            ArmyUnitTests.EndTurn(game);
            Assert.Equal(DepartmentOfScience.ConstructibleElement.State.Researched, empire.GetAgency<DepartmentOfScience>().GetTechnologyState(technology.Name));
            // Each event is heard exactly once, the strategic one before the luxury one.
            Assert.Equal(new[] { "EventResourceTypeStrategicDiscovered Iron", "EventResourceTypeLuxuryDiscovered Silk" }, discovered);
            // Single also fails if a second strategic notification was made.
            GuiNotificationResourceDiscovered notification = ((GuiNotificationManager)Services.GetService<IGuiNotificationService>()).GuiNotifications.OfType<GuiNotificationResourceTypeStrategicDiscovered>().Single();
            Assert.Equal("Iron", notification.ResourcesByContext[city.GUID].Single().Name.ToString());
            EngineLoop.Reset();
        }

        /// <summary>
        /// My army comes into sight of the other major empire's army: EventMajorFactionDiscovery is raised once for
        /// each of the pair (not again the next turn), its panel names the empire met, the relation is ColdWar on both sides
        /// and the diplomacy screen's ambassador slot shows its portrait. A third empire that has seen neither keeps Unknown
        /// with both. The server refuses an unknown empire, the same empire twice and a pair that has met.
        /// </summary>
        [Fact]
        public void MyArmyMeetingTheOtherEmpiresArmyRaisesEventMajorFactionDiscoveryOnceAndTheirRelationIsColdWar()
        {
            EngineLoop.Reset();
            // thirdEmpire gives the game three major empires; the third is the one left out of the
            // meeting.
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main", thirdEmpire: true);
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            global::Empire[] majors = game.Empires.OfType<MajorEmpire>().ToArray();
            global::Empire rival = majors[1];
            global::Empire third = majors[2];
            // The third empire sees nothing and is seen by none: it has no army.
            EncounterTests.DisbandStartingArmy(playerController, third);
            List<string> discoveries = new List<string>();
            Services.GetService<IEventService>().EventRaise += (sender, e) =>
            {
                EventMajorFactionDiscovery raised = e.RaisedEvent as EventMajorFactionDiscovery;
                if (raised != null)
                {
                    discoveries.Add(raised.Empire.Index + " met " + raised.DiscoveredEmpire.Index);
                }
            };
            Func<global::Empire, global::Empire, string> relation = (one, other) => one.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(other).State.Name.ToString();
            // Before any army is in sight, the relation is Unknown.
            Assert.Equal(DiplomaticRelationState.Names.Unknown.ToString(), relation(empire, rival));

            WorldPosition rivalArmy = rival.GetAgency<DepartmentOfDefense>().Armies.Single().WorldPosition;
            // The six orientations around the rival army are tried in turn and the first tile
            // where a ground army may spawn is taken; First throws if none of the six qualifies.
            WorldPosition beside = Enumerable.Range(0, 6).Select(direction => game.GetService<IWorldPositionningService>().GetNeighbourTile(rivalArmy, (WorldOrientation)direction)).First(tile => DepartmentOfDefense.CheckWhetherTargetPositionIsValidForUseAsArmySpawnLocation(tile, PathfindingMovementCapacity.Ground));
            // Spawning a soldier right beside the rival army is what brings the two empires into
            // sight of each other.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, beside, "UnitDesignSoldier")));
            // Ten loop steps give the discovery time to reach the notification list and open its
            // panel.
            EngineLoop.Run(10);
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            Assert.Single(guiService.GetGuiPanel<NotificationListPanel>().NotificationTable.GetComponentsInChildren<NotificationItem>(), listed => listed.GuiNotification is GuiNotificationMajorFactionDiscovery);
            NotificationPanelMajorFactionDiscovery panel = guiService.GetGuiPanel<NotificationPanelMajorFactionDiscovery>();
            Assert.True(panel.IsVisible);
            Assert.Equal("Empire met : " + rival.LocalizedName, panel.Title.Text);

            ArmyUnitTests.EndTurn(game);
            // One entry for each side of the pair, and none added by the end of turn, so the
            // discovery is not raised again.
            Assert.Equal(new[] { empire.Index + " met " + rival.Index, rival.Index + " met " + empire.Index }, discoveries);
            // Both directions are checked, and the third empire stays Unknown with each member of
            // the pair either way round.
            foreach (global::Empire[] pair in new[] { new[] { empire, rival }, new[] { rival, empire } })
            {
                Assert.Equal(DiplomaticRelationState.Names.ColdWar.ToString(), relation(pair[0], pair[1]));
                Assert.Equal(DiplomaticRelationState.Names.Unknown.ToString(), relation(third, pair[0]));
                Assert.Equal(DiplomaticRelationState.Names.Unknown.ToString(), relation(pair[0], third));
            }

            // The control banner's toggles are indexed by GameScreenType, so this click opens the
            // diplomacy screen.
            guiService.GetGuiPanel<ControlBanner>().ScreenToggles[(int)GameScreenType.Diplomacy].Click();
            EngineLoop.Run(3);
            AmbassadorGuiSlot[] slots = guiService.GetGuiPanel<GameDiplomacyScreen>().AmbassadorsTable.GetComponentsInChildren<AmbassadorGuiSlot>(false);
            // Only active slots are read: the rival shows its faction's ambassador portrait, the
            // empire not yet met the unknown one, in that order.
            Assert.Equal(new[] { "Gui/DynamicBitmaps/Factions/" + rival.Faction.Name + "AmbassadorLarge", "Gui/DynamicBitmaps/Factions/ambassadorUnknownLarge" }, slots.Select(slot => slot.NormalImage.Image.name));

            // Each of these is refused: a pair that has already met, an empire discovering itself,
            // and an index equal to Empires.Length, one past the last empire.
            Assert.False(ArmyUnitTests.Post(playerController, new OrderNotifyEmpireDiscovery(empire.Index, rival.Index, beside)));
            Assert.False(ArmyUnitTests.Post(playerController, new OrderNotifyEmpireDiscovery(empire.Index, empire.Index, beside)));
            Assert.False(ArmyUnitTests.Post(playerController, new OrderNotifyEmpireDiscovery(empire.Index, game.Empires.Length, beside)));
            EngineLoop.Reset();
        }

        /// <summary>
        /// The AI proposes the human a peace contract: its notification panel is titled from its GuiElement, with the
        /// proposer's name, and so is the human's refusal. The peace the human proposes, the AI sends back as its own: it is
        /// titled a counter-proposal.
        /// </summary>
        [Fact]
        public void AContractProposedToTheHumanIsTitledFromItsGuiElement_ACounterProposalLikewise()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire human = (global::Empire)playerController.Empire;
            // The AI is the first major empire that is not the human's.
            MajorEmpire ai = game.Empires.OfType<MajorEmpire>().First(major => major != human);
            DepartmentOfForeignAffairs.ConstructibleElement peace;
            Assert.True(Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>(false).TryGetValue("DiplomaticTermPeace", out peace));
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            // Builds a contract the way a player does, one posted order per step: create it, read
            // it back as the active contract of the pair, add the peace term, then mark it
            // Proposed. Every post and the lookup must succeed.
            DiplomaticContract Propose(global::Empire proposer, global::Empire receiver, PlayerController controller)
            {
                DiplomaticContract contract;
                Assert.True(ArmyUnitTests.Post(controller, new OrderCreateDiplomaticContract(proposer, receiver)));
                Assert.True(game.GetService<IDiplomacyService>().TryGetActiveDiplomaticContract(proposer, receiver, out contract));
                DiplomaticTerm term = new DiplomaticTermDiplomaticRelationState((DiplomaticTermDiplomaticRelationStateDefinition)peace, proposer, proposer, receiver);
                Assert.True(ArmyUnitTests.Post(controller, new OrderChangeDiplomaticContractTermsCollection(contract, new[] { DiplomaticTermChange.Add(term) })));
                Assert.True(ArmyUnitTests.Post(controller, new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Proposed)));
                return contract;
            }

            string Open(DiplomaticContract contract)
            {
                EngineLoop.Run(5);
                // A contract raises a state-change notification at each step, so Last picks the
                // newest one for this contract, the one the title must describe.
                NotificationItem item = guiService.GetGuiPanel<NotificationListPanel>().NotificationTable.GetComponentsInChildren<NotificationItem>().Last(listed => (listed.GuiNotification.RaisedEvent as EventDiplomaticContractStateChange)?.DiplomaticContract == contract);
                item.Toggle.OnSwitchMethod = "OnToggleEventCB";
                // The click opens the contract's notification panel; two more loop steps let it
                // show before its title is read.
                item.Toggle.Click();
                EngineLoop.Run(2);
                NotificationPanelDiplomaticContractStateChange panel = guiService.GetGuiPanel<NotificationPanelDiplomaticContractStateChange>();
                Assert.True(panel.IsVisible);
                return panel.Title.Text;
            }

            // The AI's own controller posts the orders, so the proposer is the AI and the receiver
            // the human.
            DiplomaticContract proposed = Propose(ai, human, ai.PlayerControllers.AI);
            Assert.Equal("Contract proposed : " + ai.LocalizedName, Open(proposed));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderChangeDiplomaticContractState(proposed, DiplomaticContractState.Refused)));
            // Open again takes the newest notification for the same contract, which is now the
            // refusal.
            Assert.Equal("Contract refused : " + ai.LocalizedName, Open(proposed));

            DiplomaticContract countered = Propose(human, ai, playerController);
            // The AI takes the human's contract back to Negotiation and proposes it again; this
            // second proposal by the receiver is what gets the counter-proposal title.
            Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.AI, new OrderChangeDiplomaticContractState(countered, DiplomaticContractState.Negotiation)));
            Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.AI, new OrderChangeDiplomaticContractState(countered, DiplomaticContractState.Proposed)));
            Assert.Equal("Counter-proposal : " + ai.LocalizedName, Open(countered));
            EngineLoop.Reset();
        }

        /// <summary>
        /// Runs the start as the player does, then finds the service as the game does.
        /// </summary>
        private static TService Start<TService>() where TService : class
        {
            // Resetting first means every service test runs the start on a fresh engine loop.
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            EngineLoop.Run(10);
            return Services.GetService<TService>();
        }
    }
}
