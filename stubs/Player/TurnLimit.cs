// Stand-in for the end-turn button that the code does not hold: the Player's --turns option. It ends the local
// player's turn (with --ai, the watching player's) through the game's end-turn service once the client is in
// Turn_Main, as the button would, goes on past the game's end through the game-ended panel's Continue, and
// quits once the given number of turns have ended (on the host, once the last one is autosaved). (The game's types
// are reached by name, as the code loads its own types.)
using System;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Ends the human empire 0's turns and quits after <see cref="Turns"/> turns have ended (Game.Turn reached it).
    /// </summary>
    public class TurnLimit : MonoBehaviour
    {
        private object gameEnded;

        public int Turns { get; set; }

        private void Update()
        {
            IGameService gameService = Services.GetService<IGameService>();
            object game = (gameService == null) ? null : gameService.Game;
            PropertyInfo turnProperty = (game == null) ? null : game.GetType().GetProperty("Turn");
            if (turnProperty == null)
            {
                return;
            }

            int turn = (int)turnProperty.GetValue(game);
            if (turn >= this.Turns && TurnLimit.IsSaved(turn))
            {
                UnityEngine.Debug.Log(string.Format("Player: {0} turn(s) have ended; quitting.", turn));
                UnityEngine.Application.Quit();
                return;
            }

            IService endTurnService = Services.GetService(Type.GetType("IEndTurnService, Assembly-CSharp", true));
            object lastGameClientState = (endTurnService == null) ? null : endTurnService.GetType().GetProperty("LastGameClientState").GetValue(endTurnService);
            if (lastGameClientState != null && lastGameClientState.GetType().Name == "GameClientState_Turn_Main")
            {
                endTurnService.GetType().GetMethod("TryToEndTurn").Invoke(endTurnService, null);
            }
            else if (lastGameClientState != null && lastGameClientState.GetType().Name == "GameClientState_DealWithGameEndingConditions" && lastGameClientState != this.gameEnded)
            {
                // The game-ended notification pops its panel up once no other notification panel is open (the player
                // closes one left open, such as turn 0's season change); the panel's Continue deals with the game's end
                // and play goes on (with no GUI, the victory manager deals with it).
                Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
                Cyrotor.Unity.Gui.GuiPanel panel = (guiService == null) ? null : guiService.GetGuiPanel(Type.GetType("GameEndedModalPanel, Assembly-CSharp", true));
                Cyrotor.Unity.Gui.GuiPanel opened = (Cyrotor.Unity.Gui.GuiPanel)Type.GetType("NotificationPanelBase, Assembly-CSharp", true).GetField("OpenedPanel").GetValue(null);
                if (panel != null && panel.IsVisible)
                {
                    this.gameEnded = lastGameClientState;
                    panel.SendMessage("OnContinueCB", panel.gameObject);
                }
                else if (opened != null && opened != panel)
                {
                    opened.SendMessage("OnMinimizeCB", opened.gameObject);
                }
            }
        }

        /// <summary>
        /// True once the hosting server has autosaved the turn (a turn ends with its autosave); a joining Player has no
        /// server.
        /// </summary>
        private static bool IsSaved(int turn)
        {
            ISessionService sessionService = Services.GetService<ISessionService>();
            IService serialization = Services.GetService(Type.GetType("IGameSerializationService, Assembly-CSharp", true));
            if (serialization == null || sessionService == null || sessionService.Session == null || !sessionService.Session.IsHosting)
            {
                return true;
            }

            object descriptor = serialization.GetType().GetProperty("GameSaveDescriptor").GetValue(serialization);
            return descriptor != null && (int)descriptor.GetType().GetProperty("Turn").GetValue(descriptor) >= turn;
        }
    }
}
