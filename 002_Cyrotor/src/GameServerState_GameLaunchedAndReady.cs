using System;

/// <summary>
/// Server state once the game is created: waits until every client has launched the game too (the host's own client
/// included), then begins the first turn.
/// </summary>
public class GameServerState_GameLaunchedAndReady : GameServerState
{
	public GameServerState_GameLaunchedAndReady(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Run()
	{
		base.Run();
		if (base.VerifyGameClientStateSynchronization<GameClientState_GameLaunchedAndReady>() && base.VerifyGameClientOrderProcessingSynchronization())
		{
			base.GameServer.PostStateChange(typeof(GameServerState_Turn_Begin), new object[0]);
		}
	}
}
