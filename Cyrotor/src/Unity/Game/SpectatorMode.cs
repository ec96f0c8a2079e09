namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// How a player controller watches the game: None for a player who plays; Smart for a spectator whose view
    /// follows the game by itself (the battles it watches are shown without the player's controls).
    /// </summary>
    public enum SpectatorMode
    {
        None,
        Smart,
    }
}
