/*
 * Server state that creates the game through IGameService and routes the outcome. Begin subscribes
 * to the completion and progress events before starting creation. End unsubscribes them and,
 * unless aborted, registers the GameServer as the game's battle encounter repository service. On
 * completion, a created game moves the server to GameServerState_GameLaunchedAndReady.
 * Cancellation, an exception or a missing game instead send the runtime back to
 * RuntimeState_OutGame.
 */
using System;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;

public class GameServerState_LaunchGame : GameServerState
{
	private IGameService gameService;

	public GameServerState_LaunchGame(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
		this.gameService.CreateGameComplete += this.GameService_CreateGameComplete;
		this.gameService.CreateGameProgressChange += this.GameService_CreateGameProgressChange;
		// The handlers are attached first, so they are in place before creation starts.
		this.gameService.CreateGame();
	}

	public override void End(bool abort)
	{
		base.End(abort);
		this.gameService.CreateGameComplete -= this.GameService_CreateGameComplete;
		this.gameService.CreateGameProgressChange -= this.GameService_CreateGameProgressChange;
		if (!abort)
		{
			base.GameServer.Game.Services.AddService<IBattleEncounterRepositoryService>(base.GameServer);
		}
	}

	private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
	{
		// Cancellation only returns to the out-of-game runtime state; nothing is shown or thrown.
		if (e.Cancelled)
		{
			IRuntimeService service = Cyrotor.Unity.Framework.Services.GetService<IRuntimeService>();
			if (service != null && service.Runtime != null)
			{
				service.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
			}
			return;
		}
		else if (e.Exception != null)
		{
			if (MessagePanel.Instance != null)
			{
				string message = "%GameCreationException";
				// The generic message key is replaced when the inner exception is a
				// WorldGeneratorException.
				if (e.Exception.InnerException is WorldGeneratorException)
				{
					message = "%WorldGeneratorException";
				}
				MessagePanel.Instance.Show(message, string.Empty, MessagePanelButtons.Ok, null, MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
			}
			IRuntimeService service2 = Cyrotor.Unity.Framework.Services.GetService<IRuntimeService>();
			if (service2 != null && service2.Runtime != null)
			{
				service2.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
			}
			// The exception is rethrown after the runtime state change has been posted.
			throw e.Exception;
		}
		if (e.Game != null)
		{
			base.GameServer.PostStateChange(typeof(GameServerState_GameLaunchedAndReady), new object[0]);
		}
		else
		{
			IRuntimeService service3 = Cyrotor.Unity.Framework.Services.GetService<IRuntimeService>();
			if (service3 != null && service3.Runtime != null)
			{
				service3.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
			}
			// A completion with no game, no error and no cancellation also returns out of game,
			// then throws.
			throw new NotImplementedException("The game creation process has failed unexpectedly.");
		}
	}

	private void GameService_CreateGameProgressChange(object sender, CreateGameProgressChangeEventArgs e)
	{
	}
}
