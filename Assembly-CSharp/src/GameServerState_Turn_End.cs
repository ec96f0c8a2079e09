/*
 * Server turn phase that closes a turn. RunAsync runs the "GameServerState_Bailiff" passes for
 * every empire, then the "GameServerState_Turn_End" passes for every empire, refreshing each
 * empire after its passes. It then waits four frames and until no orders are pending. When the
 * coroutine finishes, Run tells clients to enter GameClientState_Turn_End and moves the server to
 * GameServerState_Turn_Ended.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;

public class GameServerState_Turn_End : GameServerState
{
	private Coroutine coroutine;

	public GameServerState_Turn_End(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		base.GameServer.GetPlayerControllerById("server").PostOrder(new OrderDebugInfo("GameServerState.Begin", new string[]
		{
			"ServerState",
			"Turn_End",
			"Begin"
		}));
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	public override void Run()
	{
		base.Run();
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			// Clients are sent the state change before the server moves to its own next state.
			Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_End));
			base.GameServer.SendMessageToClients(ref message);
			base.GameServer.PostStateChange(typeof(GameServerState_Turn_Ended), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		foreach (Empire empire in base.GameServer.Game.Empires)
		{
			yield return empire.DoPasses("GameServerState_Bailiff");
			empire.Refresh(false);
		}
		// The loops are separate, so every empire's bailiff passes finish before any empire's
		// turn-end passes start.
		foreach (Empire empire in base.GameServer.Game.Empires)
		{
			yield return empire.DoPasses("GameServerState_Turn_End");
			empire.Refresh(false);
		}
		yield return Coroutine.WaitForNumberOfFrames(4u);
		while (base.GameServer.HasPendingOrders)
		{
			yield return null;
		}
		yield break;
	}
}
