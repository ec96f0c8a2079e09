/*
 * Server turn phase that tells clients to enter GameClientState_DealWithGameEndingConditions. It
 * then waits until the client state check reports GameClientState_DealtWithGameEndingConditions,
 * and after that discards the victory conditions raised this turn. Run moves to
 * GameServerState_Turn_AI once the coroutine finishes.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class GameServerState_Turn_DealWithGameEndingConditions : GameServerState
{
	private Coroutine coroutine;

	public GameServerState_Turn_DealWithGameEndingConditions(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Cyrotor.Unity.Messaging.Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_DealWithGameEndingConditions));
		// Clients are told to change state before the coroutine starts polling for their
		// synchronized state.
		base.GameServer.SendMessageToClients(ref message);
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	public override void End(bool abort)
	{
		this.coroutine = null;
		base.End(abort);
	}

	public override void Run()
	{
		base.Run();
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			base.GameServer.PostStateChange(typeof(GameServerState_Turn_AI), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		while (!this.VerifyGameClientStateSynchronization<GameClientState_DealtWithGameEndingConditions>())
		{
			yield return null;
		}
		IVictoryManagementService victoryManagementService = base.GameServer.Game.Services.GetService<IVictoryManagementService>();
		// Runs only after the synchronization check has passed.
		victoryManagementService.DiscardAllVictoryConditionsRaisedThisTurn();
		yield break;
	}
}
