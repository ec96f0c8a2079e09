/*
 * Relays synchronization state changes: NotifySynchronizationStateChanged takes a sender and
 * arguments in event-handler form.
 */
using System;
using Cyrotor.Unity.Framework;

public interface ISynchronizationService : IService
{
    event EventHandler<SynchronizationStateChangedArgs> SynchronizationStateChanged;

    void NotifySynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e);
}
