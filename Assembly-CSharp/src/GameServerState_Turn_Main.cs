/*
 * Server-side main phase of a turn. On entry it posts a debug order through the "server" player
 * controller, tells clients to enter GameClientState_Turn_Begin, and caches the battle encounter
 * service and the AI helpers. Each Run updates encounters and ticks the AI while clients are in
 * the main or finished states. It moves the server to GameServerState_Turn_Finished once clients
 * have finished and order processing is synchronized.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Framework;

public class GameServerState_Turn_Main : GameServerState<GameServerState_Turn_Main>
{
    private TickableRepository tickableRepository;

    private ISynchronousJobRepositoryAIHelper synchronousJobRepositoryAIHelper;

    public GameServerState_Turn_Main(GameServer gameServer) : base(gameServer)
	{
	}

	[Ancillary]
	private IBattleEncounterRepositoryService EncounterRepositoryService { get; set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.GameServer.GetPlayerControllerById("server").PostOrder(new OrderDebugInfo("GameServerState.Begin", new string[]
		{
			"ServerState",
			"Turn_Main",
			"Begin"
		}));
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_Begin));
		this.GameServer.SendMessageToClients(ref message);
		this.EncounterRepositoryService = this.GameServer.Game.GetService<IBattleEncounterRepositoryService>();
		// Without AIScheduler services the helpers stay null, and Run then skips AI ticking.
		if (AIScheduler.Services != null)
		{
			this.tickableRepository = (AIScheduler.Services.GetService<ITickableRepositoryAIHelper>() as TickableRepository);
			this.synchronousJobRepositoryAIHelper = AIScheduler.Services.GetService<ISynchronousJobRepositoryAIHelper>();
		}
    }

	public override void Run()
	{
		base.Run();
		if (this.EncounterRepositoryService != null)
		{
			this.UpdateEncounters();
		}
		if (base.VerifyGameClientStateSynchronization(new Type[]
		{
			typeof(GameClientState_Turn_Main),
			typeof(GameClientState_Turn_Finished)
		}) && this.GameServer.AIScheduler != null)
		{
			if (this.tickableRepository != null)
			{
				this.tickableRepository.Tick();
			}
			// Pending synchronous AI jobs end this Run early, so the turn cannot finish until that
			// job repository is empty.
			if (this.synchronousJobRepositoryAIHelper != null && !this.synchronousJobRepositoryAIHelper.IsEmpty)
			{
				return;
			}
		}
		// Both checks must pass in the same Run; otherwise the state stays as it is and is checked
		// again on the next Run.
		if (base.VerifyGameClientStateSynchronization<GameClientState_Turn_Finished>() && base.VerifyGameClientOrderProcessingSynchronization())
		{
            base.GameServer.PostStateChange(typeof(GameServerState_Turn_Finished), new object[0]);
		}
	}

	private void UpdateEncounters()
	{
		foreach (BattleEncounter battleEncounter in this.EncounterRepositoryService)
		{
			battleEncounter.Update();
		}
	}
}
