/*
 * Event data that keeps only the runtime type of a client state, not the state object.
 */
using System;

public class GameClientStateChangeEventArgs : EventArgs {
    public GameClientStateChangeEventArgs(GameClientState gameClientState) {
        this.GameClientStateType = gameClientState.GetType();
    }

    public Type GameClientStateType { get; private set; }
}
