namespace Cyrotor.Unity.Event
{
    /// <summary>
    /// An event that concerns one empire of the game.
    /// </summary>
    public class GameEvent : Event
    {
        public GameEvent(Cyrotor.Unity.Game.Empire empire, StaticString eventName)
            : base(eventName)
        {
            this.Empire = empire;
        }

        public Cyrotor.Unity.Game.Empire Empire { get; private set; }
    }
}
