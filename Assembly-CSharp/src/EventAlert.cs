/*
 * A game event for one empire carrying a free-text alert message, identified by a shared static
 * event name.
 */
using Cyrotor.Unity.Event;

public class EventAlert : GameEvent
{
    public static Cyrotor.StaticString Name = "EventAlert";

    public EventAlert(Empire empire, string message)
        : base(empire, Name)
    {
        this.Message = message;
    }

    public string Message { get; private set; }
}
