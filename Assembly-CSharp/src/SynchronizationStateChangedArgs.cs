/*
 * Event data holding one synchronization state, set only in the constructor.
 */
using System;

public class SynchronizationStateChangedArgs : EventArgs {
    public SynchronizationStateChangedArgs(SynchronizationState syncState) {
        this.SyncState = syncState;
    }

    public SynchronizationState SyncState { get; private set; }
}
