using System;

namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// Tells the game service's listeners that the current game is set or released.
    /// </summary>
    public class GameChangeEventArgs : EventArgs
    {
        public GameChangeEventArgs(GameChangeAction action, IGame game)
        {
            this.Action = action;
            this.Game = game;
        }

        public GameChangeAction Action { get; private set; }

        public IGame Game { get; private set; }
    }
}
