namespace Cyrotor.Unity.Event
{
    /// <summary>
    /// Something that happened, raised through the event service; the name tells listeners which kind it is.
    /// </summary>
    public class Event
    {
        public Event(StaticString eventName)
        {
            this.EventName = eventName;
        }

        public StaticString EventName { get; private set; }
    }
}
