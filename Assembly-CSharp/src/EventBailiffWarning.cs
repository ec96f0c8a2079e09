/*
 * A game event for an empire that carries nothing beyond the empire and its shared event name.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventBailiffWarning : GameEvent
{
    public static Cyrotor.StaticString Name = "EventBailiffWarning";

    public EventBailiffWarning(Cyrotor.Unity.Game.Empire empire)
        : base(empire, Name)
    {
    }
}
