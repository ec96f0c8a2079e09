using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// Makes the game and holds the current one.
    /// </summary>
    public interface IGameService : IService
    {
        event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

        event EventHandler<CreateGameProgressChangeEventArgs> CreateGameProgressChange;

        event EventHandler<GameChangeEventArgs> GameChange;

        IGame Game { get; }

        /// <summary>
        /// Starts making the game; CreateGameComplete tells when it is done.
        /// </summary>
        void CreateGame();
    }
}
