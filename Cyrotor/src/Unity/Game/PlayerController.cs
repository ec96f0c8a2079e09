namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// The framework base of a player controller: the player (by id) that controls an empire.
    /// </summary>
    public class PlayerController
    {
        public StaticString PlayerID { get; set; }

        public Empire Empire { get; set; }

        /// <summary>
        /// Other than None for a player who only watches: the empire's private views are not theirs.
        /// </summary>
        public SpectatorMode SpectatorMode { get; set; }
    }
}
