using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

/// <summary>
/// Server state once the game is created: in a network session it first saves the game, which joining clients download
/// (the server answers their requests with the current save); then it waits until every client has launched the game
/// too (the host's own client included), and begins the first turn.
/// </summary>
public class GameServerState_GameLaunchedAndReady : GameServerState
{
	private Cyrotor.Coroutine coroutine;

	public GameServerState_GameLaunchedAndReady(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
		if (gameSerializationService != null && base.GameServer.Session.SessionMode != SessionMode.SinglePlayer)
		{
			string title = "%AutoSaveFileName";
			string outputFileName = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.TempDirectory, string.Format("{0}.zip", title));
			this.coroutine = Cyrotor.Coroutine.StartCoroutine(gameSerializationService.SaveGameAsync(title, outputFileName, GameSaveOptions.None));
		}
	}

	public override void End(bool abort)
	{
		this.coroutine = null;
		base.End(abort);
	}

	public override void Run()
	{
		base.Run();
		if (this.coroutine != null && !this.coroutine.IsFinished)
		{
			this.coroutine.Run();
			return;
		}

		if (base.VerifyGameClientStateSynchronization<GameClientState_GameLaunchedAndReady>() && base.VerifyGameClientOrderProcessingSynchronization())
		{
			base.GameServer.PostStateChange(typeof(GameServerState_Turn_Begin), new object[0]);
		}
	}
}
