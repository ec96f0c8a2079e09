/*
 * Carries one GameClientConnectionState as event data, set once by the constructor and read-only
 * outside the class.
 */
using System;

public class GameClientConnectionStateChangeEventArgs : EventArgs
{
	public GameClientConnectionStateChangeEventArgs(GameClientConnectionState gameClientConnectionState)
	{
		this.GameClientConnectionState = gameClientConnectionState;
	}

	public GameClientConnectionState GameClientConnectionState { get; private set; }
}
