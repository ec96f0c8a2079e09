using System;
using System.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Event
{
    /// <summary>
    /// The manager that gives the event service: a notified event reaches the listeners at once, in the order they
    /// subscribed, before Notify returns.
    /// </summary>
    public class EventManager : Manager, IEventService
    {
        public event EventHandler<EventRaiseEventArgs> EventRaise;

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();
            Services.AddService<IEventService>(this);
        }

        public void Notify(Event raisedEvent)
        {
            EventHandler<EventRaiseEventArgs> eventRaise = this.EventRaise;
            if (eventRaise != null)
            {
                eventRaise(this, new EventRaiseEventArgs(raisedEvent));
            }
        }
    }
}
