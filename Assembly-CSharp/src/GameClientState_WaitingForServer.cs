/*
 * This is the first client state. It shows a 0.1 progress message and moves to
 * GameClientState_ConnectingToServer once a server is known. In single-player, Begin does this at
 * once. Otherwise Run polls every tick until Session.SteamIDServer is non-null and valid, and
 * calls GameClient.OnSteamGameServerReady before posting the change.
 */
using System;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Session;

public class GameClientState_WaitingForServer : GameClientState
{
	public GameClientState_WaitingForServer(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);

		Progress.SetProgress(0.1f, "Waiting for server...", new object[] { "NETWORKING" });

		if (this.GameClient.Session.SessionMode == SessionMode.SinglePlayer)
		{
			this.GameClient.OnSteamGameServerReady();
			this.GameClient.PostStateChange(typeof(GameClientState_ConnectingToServer), new object[] { });
		}
	}

	public override void Run()
	{
		base.Run();

		if (this.GameClient.Session.SteamIDServer != null && this.GameClient.Session.SteamIDServer.IsValid)
		{
			this.GameClient.OnSteamGameServerReady();
			this.GameClient.PostStateChange(typeof(GameClientState_ConnectingToServer), new object[0]);
		}
	}
}
