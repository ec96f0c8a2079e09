/*
 * Starts the connection on entry, then maps GameClient.GameClientConnectionState to the next state
 * on each tick. Connected leads to GameClientState_ConnectedToServer. Failure, timeout or
 * disconnection all lead to GameClientState_DisconnectedFromServer. ConnectingToServer keeps
 * waiting.
 */
using System;
using Cyrotor;
using Cyrotor.Diagnostics;

public class GameClientState_ConnectingToServer : GameClientState
{
	public GameClientState_ConnectingToServer(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		switch (this.GameClient.GameClientConnectionState)
		{
			case GameClientConnectionState.ConnectedToServer:
				break;

			case GameClientConnectionState.ConnectionToServerHasFailed:
			case GameClientConnectionState.ConnectionToServerHasTimedOut:
				throw new NotImplementedException();

			// Only a disconnected client starts a new connection; an already connected client
			// falls through to Run, which moves on at once.
			case GameClientConnectionState.DisconnectedFromServer:
				this.GameClient.Connect();

				Progress.SetProgress(0.2f, "Connecting to server...", new object[] { "NETWORKING" });
				break;

			default:
				throw new NotImplementedException();
		}
	}

	public override void Run()
	{
		base.Run();

		switch (this.GameClient.GameClientConnectionState)
		{
			case GameClientConnectionState.ConnectedToServer:

				this.GameClient.PostStateChange(typeof(GameClientState_ConnectedToServer), new object[0]);
				break;

			// Connect has been issued and no result is known yet, so the state stays put and is
			// checked again on the next tick.
			case GameClientConnectionState.ConnectingToServer:
				break;

			case GameClientConnectionState.ConnectionToServerHasFailed:
			case GameClientConnectionState.ConnectionToServerHasTimedOut:
				this.GameClient.PostStateChange(typeof(GameClientState_DisconnectedFromServer), new object[0]);
				break;

			case GameClientConnectionState.DisconnectedFromServer:
				this.GameClient.PostStateChange(typeof(GameClientState_DisconnectedFromServer), new object[0]);
				break;

			default:
				throw new NotImplementedException();
		}
	}
}
