using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

namespace Cyrotor.Unity.Game
{
	/// <summary>
	/// Gives IGameService: makes the game of the current session and holds it as the current game, until the session
	/// is closed.
	/// </summary>
	public class GameService : Manager, IGameService
	{
		private Cyrotor.Coroutine creation;

		public event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

		public event EventHandler<CreateGameProgressChangeEventArgs> CreateGameProgressChange;

		public event EventHandler<GameChangeEventArgs> GameChange;

		public IGame Game { get; private set; }

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<IGameService>(this);
		}

		/// <summary>
		/// Releases the current game, then makes a new one from the current session over the next frames; the
		/// new game is the current one while it is made, so that its agencies and ancillaries reach it.
		/// </summary>
		public void CreateGame()
		{
			if (this.creation != null && !this.creation.IsFinished)
			{
				throw new InvalidOperationException("A game is already being created.");
			}

			this.ReleaseGame();
			ISessionService sessionService = Services.GetService<ISessionService>();
			if (sessionService == null || sessionService.Session == null)
			{
				throw new InvalidOperationException("A game is created in a session, and there is none.");
			}

			// A current save descriptor (a save chosen to load, or the game downloaded by a joining client) names the
			// save that the game is loaded from.
			IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
			GameSaveDescriptor gameSaveDescriptor = (gameSerializationService != null) ? gameSerializationService.GameSaveDescriptor : null;
			global::Game game = new global::Game();
			this.Game = game;
			sessionService.Session.SessionChange -= this.Session_SessionChange;
			sessionService.Session.SessionChange += this.Session_SessionChange;
			this.creation = new Cyrotor.Coroutine(this.CreateGameAsync(game, sessionService.Session, (gameSaveDescriptor != null) ? gameSaveDescriptor.SourceFileName : null), this.Creation_Exception);
		}

		protected virtual void Update()
		{
			if (this.creation != null && !this.creation.IsFinished)
			{
				this.creation.Run();
			}
		}

		protected override void Releasing()
		{
			this.ReleaseGame();
			base.Releasing();
		}

		private IEnumerator CreateGameAsync(global::Game game, Cyrotor.Unity.Session.Session session, string gameSaveFileName)
		{
			yield return game.Create(session, this.OnCreateGameProgressChange, gameSaveFileName);
			this.OnCreateGameProgressChange(1f, "The game is ready.");
			if (this.GameChange != null)
			{
				this.GameChange(this, new GameChangeEventArgs(GameChangeAction.Set, game));
			}

			if (this.CreateGameComplete != null)
			{
				this.CreateGameComplete(this, new CreateGameCompleteEventArgs(game, null, false));
			}
		}

		private void Creation_Exception(object sender, CoroutineExceptionEventArgs e)
		{
			Diagnostics.Diagnostics.LogError("[GameService] The game creation has failed: {0}", e.Exception);
			this.ReleaseGame();
			if (this.CreateGameComplete != null)
			{
				this.CreateGameComplete(this, new CreateGameCompleteEventArgs(null, new Exception("The game creation has failed.", e.Exception), false));
			}
		}

		private void OnCreateGameProgressChange(float progress, string step)
		{
			Diagnostics.Diagnostics.Log("[GameService] {0}", step);
			if (this.CreateGameProgressChange != null)
			{
				this.CreateGameProgressChange(this, new CreateGameProgressChangeEventArgs(progress, step));
			}
		}

		private void Session_SessionChange(object sender, SessionChangeEventArgs e)
		{
			if (e.Action == SessionChangeAction.Release)
			{
				((Cyrotor.Unity.Session.Session)sender).SessionChange -= this.Session_SessionChange;
				this.ReleaseGame();
			}
		}

		private void ReleaseGame()
		{
			global::Game game = this.Game as global::Game;
			if (game == null)
			{
				return;
			}

			if (this.GameChange != null)
			{
				this.GameChange(this, new GameChangeEventArgs(GameChangeAction.Releasing, game));
			}

			game.Release();
			this.Game = null;
		}
	}
}
