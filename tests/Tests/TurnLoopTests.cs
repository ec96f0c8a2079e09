extern alias player;
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class TurnLoopTests
    {
        /// <summary>
        /// A new single-player game with --turns 2: each turn runs the server and client turn states in order and
        /// Game.Turn counts the turns.
        /// </summary>
        [Fact]
        public void EachTurnRunsTheServerAndClientStatesInOrder()
        {
            EngineLoop.Reset();
            List<string> states = new List<string>();
            global::Game game = TurnLoopTests.StartNewGame(2, states, 20000);

            Assert.True(EngineLoop.IsQuitting);
            Assert.Equal(2, game.Turn);
            string[] turn =
            {
                "GameServerState_Turn_Begin", "GameServerState_Turn_CheckForGameEndingConditions", "GameServerState_Turn_AI",
                "GameServerState_Turn_Main", "GameClientState_Turn_Begin", "GameClientState_Turn_Main",
                "GameClientState_Turn_Finished", "GameServerState_Turn_Finished", "GameServerState_Turn_End",
                "GameServerState_Turn_Ended", "GameClientState_Turn_End", "GameClientState_Turn_Ended",
            };
            int index = states.IndexOf("GameServerState_GameLaunchedAndReady");
            Assert.True(index >= 0);
            for (int count = 0; count < 2; count++)
            {
                foreach (string state in turn)
                {
                    index = states.IndexOf(state, index + 1);
                    Assert.True(index >= 0, string.Format("{0} of turn {1} is missing or out of order.", state, count));
                }
            }

            EngineLoop.Reset();
        }

        /// <summary>
        /// An order posted with a ticket by the active player controller is preprocessed on the server, processed,
        /// and its ticket raised as processed; an order its preprocessor refuses raises its ticket as refused and is
        /// never processed.
        /// </summary>
        [Fact]
        public void AnOrderIsPreprocessedProcessedAndItsTicketRaised()
        {
            EngineLoop.Reset();
            List<string> logged = new List<string>();
            Cyrotor.Diagnostics.MessageLoggedEventHandler log = (message) => logged.Add(message.Message);
            Cyrotor.Diagnostics.Diagnostics.MessageLogged += log;
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            Ticket accepted;
            Ticket refused;
            playerController.PostOrder(new OrderDebugInfo("TicketTest", "accepted"), out accepted);
            playerController.PostOrder(new OrderDebugInfo(string.Empty, "refused"), out refused);
            for (int frame = 0; frame < 100 && !(accepted.Raised && refused.Raised); frame++)
            {
                EngineLoop.Update();
            }

            Assert.Equal(PostOrderResponse.Processed, accepted.PostOrderResponse);
            Assert.Equal(PostOrderResponse.PreprocessHasFailed, refused.PostOrderResponse);
            Assert.Contains(logged, line => line.Contains("TicketTest accepted"));
            Assert.DoesNotContain(logged, line => line.Contains("refused"));
            Cyrotor.Diagnostics.Diagnostics.MessageLogged -= log;
            EngineLoop.Reset();
        }

        /// <summary>
        /// The data's turn limit (VictoryConditionTurnLimit, $(Turn) &gt;= 100) met at the turn's begin: the server
        /// deals with the game's end, the client raises EventGameEnded, its notification shows the game-ended panel, and
        /// once the end is dealt with (the panel's Continue, pressed by the --turns player) play goes on to the next turn.
        /// </summary>
        [Fact]
        public void AVictoryConditionMetEndsTheGameAndPlayGoesOn()
        {
            EngineLoop.Reset();
            List<string> states = new List<string>();
            global::Game game = TurnLoopTests.StartNewGame(-1, states, 20000, "GameClientState_Turn_Main");
            List<string> events = new List<string>();
            Services.GetService<IEventService>().EventRaise += (sender, e) => events.Add(e.RaisedEvent.GetType().Name);
            game.Turn = 99;
            new GameObject("TurnLimit").AddComponent<player::Player.TurnLimit>().Turns = 101;
            GameEndedModalPanel panel = Services.GetService<IGuiService>().GetGuiPanel<GameEndedModalPanel>();
            bool shown = false;
            for (int frame = 0; frame < 2000 && !EngineLoop.IsQuitting; frame++)
            {
                EngineLoop.Update();
                shown |= panel.IsVisible;
            }

            Assert.True(EngineLoop.IsQuitting);
            Assert.Equal(101, game.Turn);
            Assert.Contains("EventGameEnded", events);
            Assert.True(shown, "The game-ended panel did not show.");
            Assert.Contains("EventDealtWithGameEndingConditions", events);
            int index = states.IndexOf("GameServerState_Turn_CheckForGameEndingConditions", states.IndexOf("GameClientState_Turn_Ended"));
            foreach (string state in new[] { "GameServerState_Turn_DealWithGameEndingConditions", "GameClientState_DealWithGameEndingConditions", "GameClientState_DealtWithGameEndingConditions", "GameServerState_Turn_AI", "GameClientState_Turn_Ended" })
            {
                index = states.IndexOf(state, index + 1);
                Assert.True(index >= 0, state + " is missing or out of order.");
            }

            global::Session session = (global::Session)Services.GetService<ISessionService>().Session;
            Assert.Equal("VictoryConditionTurnLimit", session.GetLobbyData<string>("VictoryConditions0", null));
            EngineLoop.Reset();
        }

        /// <summary>
        /// Starts a new single-player game as the Player does (--new-game, --ai when allAI, and --turns when turns >= 0),
        /// recording the server and client states that begin; runs until the Player quits or the client reaches the named
        /// state. A third major empire when asked.
        /// </summary>
        internal static global::Game StartNewGame(int turns, List<string> states, int maxFrames, string untilClientState = null, bool allAI = false, bool host = false, bool thirdEmpire = false)
        {
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            player::Player.LobbyOptions lobby = new GameObject("Lobby").AddComponent<player::Player.LobbyOptions>();
            lobby.AllAI = allAI;
            lobby.Host = host;
            if (turns >= 0)
            {
                new GameObject("TurnLimit").AddComponent<player::Player.TurnLimit>().Turns = turns;
            }

            List<IGameInterface> recorded = new List<IGameInterface>();
            for (int frame = 0; frame < maxFrames && !EngineLoop.IsQuitting; frame++)
            {
                EngineLoop.Update();
                ISessionService sessionService = Services.GetService<ISessionService>();
                global::Session session = (sessionService == null) ? null : sessionService.Session as global::Session;
                if (session != null)
                {
                    // One world for every test: the lobby's seed, as a lobby screen would give it.
                    if (session.GameServer == null && string.IsNullOrEmpty(session.GetLobbyData<string>("Seed")))
                    {
                        session.SetLobbyData("Seed", "99");
                    }

                    // A hosted network session that no one joins: its second empire is AI.
                    if (host && session.IsOpened && session.GameServer == null && string.IsNullOrEmpty(session.GetLobbyData<string>("Empire1")))
                    {
                        session.SetLobbyData("Empire1", "AI");
                    }

                    // A third major empire when asked: an AI slot of the first slot's faction.
                    if (thirdEmpire && session.GameServer == null && !string.IsNullOrEmpty(session.GetLobbyData<string>("Faction0")) && string.IsNullOrEmpty(session.GetLobbyData<string>("Empire2")))
                    {
                        session.SetLobbyData("Faction2", session.GetLobbyData<string>("Faction0"));
                        session.SetLobbyData("Empire2", "AI");
                    }

                    TurnLoopTests.Record(session.GameServer, recorded, states);
                    TurnLoopTests.Record(session.GameClient, recorded, states);
                }

                IEndTurnControl endTurnControl = Services.GetService<IEndTurnService>() as IEndTurnControl;
                if (untilClientState != null && endTurnControl != null && endTurnControl.LastGameClientState != null && endTurnControl.LastGameClientState.GetType().Name == untilClientState)
                {
                    break;
                }
            }

            return Services.GetService<IGameService>().Game as global::Game;
        }

        private static void Record(IGameInterface gameInterface, List<IGameInterface> recorded, List<string> states)
        {
            if (gameInterface == null || recorded.Contains(gameInterface))
            {
                return;
            }

            recorded.Add(gameInterface);
            states.Add(gameInterface.CurrentState == null ? string.Empty : gameInterface.CurrentState.GetType().Name);
            gameInterface.StateChange += (sender, e) =>
            {
                if (e.Action == FiniteStateChangeAction.Begin)
                {
                    states.Add(e.State.GetType().Name);
                }
            };
        }
    }
}
