using System;

namespace Cyrotor.Unity.Event
{
    /// <summary>
    /// Carries the event that the event service raises to its listeners.
    /// </summary>
    public class EventRaiseEventArgs : EventArgs
    {
        public EventRaiseEventArgs(Event raisedEvent)
        {
            this.RaisedEvent = raisedEvent;
        }

        public Event RaisedEvent { get; private set; }
    }
}
