/*
 * Picks the next step after connecting. Single-player sessions skip authentication and launch
 * directly. Private, Protected and Public sessions authenticate first. Any other mode throws.
 */
using System;
using Cyrotor.Unity.Session;

public class GameClientState_ConnectedToServer : GameClientState
{
	public GameClientState_ConnectedToServer(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		SessionMode sessionMode = this.GameClient.Session.SessionMode;
		switch (sessionMode)
		{
			case SessionMode.SinglePlayer:
				this.GameClient.PostStateChange(typeof(GameClientState_LaunchGame), new object[] { });
				return;

			case SessionMode.Private:
			case SessionMode.Protected:
			case SessionMode.Public:
				this.GameClient.PostStateChange(typeof(GameClientState_Authentication), new object[] { });
				return;

			default:
				throw new ArgumentOutOfRangeException();
		}
	}
}
