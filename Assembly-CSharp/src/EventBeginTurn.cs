/*
 * An event, not tied to any empire, that announces the start of a turn and carries its number.
 */
using Cyrotor.Unity.Event;

public class EventBeginTurn : Event
{
    public static Cyrotor.StaticString Name = (Cyrotor.StaticString)"EventBeginTurn";

    public EventBeginTurn(int turn)
        : base(Name)
    {
        this.Turn = turn;
    }

    public int Turn { get; private set; }
}
