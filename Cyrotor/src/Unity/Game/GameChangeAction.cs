namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// What happens to the current game of the game service.
    /// </summary>
    public enum GameChangeAction
    {
        /// <summary>A game has been made or loaded and is now the current one.</summary>
        Set,

        /// <summary>The current game is being released.</summary>
        Releasing,
    }
}
