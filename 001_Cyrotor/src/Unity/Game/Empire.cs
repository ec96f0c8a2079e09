namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// An empire of the game, the framework base of the game's Empire. Only declared here so that GameEvent can name
    /// it; the game model gives it its members.
    /// </summary>
    public class Empire
    {
    }
}
