/*
 * Builds the game world, then moves to GameClientState_GameLaunched. Begin shows the loading
 * screen and subscribes to the game service's creation events. A non-host starts CreateGame, while
 * a host that already has a GameClient.Game moves on at once. A host without a game starts nothing
 * here and leaves only when CreateGameComplete fires. End removes both handlers.
 */
using System;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Framework;

public class GameClientState_LaunchGame : GameClientState
{
	/// <summary>
	/// Kept so End can unsubscribe from the same service instance that Begin subscribed to.
	/// </summary>
	private IGameService gameService;

	public GameClientState_LaunchGame(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		IGuiService service = Services.GetService<IGuiService>();

		if (service != null)
		{
			service.Show(typeof(LoadingScreen), new object[0]);
			Progress.SetProgress(0.05f, "Load game.", new object[0]);
			service.ChangeCursor("Loading");
		}

		this.gameService = Services.GetService<IGameService>();
		this.gameService.CreateGameComplete += this.GameService_CreateGameComplete;
		this.gameService.CreateGameProgressChange += this.GameService_CreateGameProgressChange;

		if (this.GameClient.Session.IsHosting)
		{
			if (this.GameClient.Game != null)
			{
				this.GameClient.PostStateChange(typeof(GameClientState_GameLaunchedAndReady), new object[0]);
				return;
			}
		}
		else
		{
			this.gameService.CreateGame();
		}
	}

	public override void End(bool abort)
	{
		base.End(abort);
		this.gameService.CreateGameComplete -= this.GameService_CreateGameComplete;
		this.gameService.CreateGameProgressChange -= this.GameService_CreateGameProgressChange;
	}

	/// <summary>
	/// Cancellation, an exception or a null game each throw; only a non-null e.Game, checked last,
	/// advances the state.
	/// </summary>
	private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
	{
		if (e.Cancelled)
		{
			throw new NotImplementedException("The game creation process was canceled.");
		}
		if (e.Exception != null)
		{
			throw new NotImplementedException("The game creation process has failed.");
		}
		if (e.Game != null)
		{
			this.GameClient.PostStateChange(typeof(GameClientState_GameLaunchedAndReady), new object[0]);
			return;
		}
		throw new NotImplementedException("The game creation process has failed unexpectedly.");
	}

	private void GameService_CreateGameProgressChange(object sender, CreateGameProgressChangeEventArgs e)
	{
	}
}
