using System;

/// <summary>
/// Server state reached when every client has finished its turn and processed every order: the turn ends.
/// </summary>
public class GameServerState_Turn_Finished : GameServerState
{
	public GameServerState_Turn_Finished(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		base.GameServer.GetPlayerControllerById("server").PostOrder(new OrderDebugInfo("GameServerState.Begin", new string[]
		{
			"ServerState",
			"Turn_Finished",
			"Begin"
		}));
	}

	public override void Run()
	{
		base.Run();
		base.GameServer.PostStateChange(typeof(GameServerState_Turn_End), new object[0]);
	}
}
