using System;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Event
{
    /// <summary>
    /// Hands every notified event to the listeners of EventRaise.
    /// </summary>
    public interface IEventService : IService
    {
        event EventHandler<EventRaiseEventArgs> EventRaise;

        void Notify(Event raisedEvent);
    }
}
