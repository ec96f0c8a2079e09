/*
 * Keeps a regular panel bound to the active player's empire and follows changes of active player.
 * Game load waits frame by frame for an active controller, applies it through the change handler
 * and subscribes to the change event. Game unload sends a null controller through the same
 * handler, which unbinds, and then unsubscribes. Bind ignores repeated calls for the same empire,
 * so subclasses see each empire only once.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class GuiPlayerControllerPanel : GuiPanel
{
	public Empire Empire { get; private set; }

	public PlayerController PlayerController { get; private set; }

	public virtual void Bind(Empire empire)
	{
		// Rebinding the same empire does nothing, so subclass overrides never run Unbind and Bind
		// back to back for an unchanged empire.
		if (this.Empire == empire)
		{
			return;
		}
		if (this.Empire != null)
		{
			this.Unbind();
		}
		this.Empire = empire;
	}

	public virtual void Unbind()
	{
		this.Empire = null;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IGameService service = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService playerControllerRepository = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
		while (playerControllerRepository.ActivePlayerController == null)
		{
			yield return null;
		}
		PlayerControllerRepository_ActivePlayerControllerChange(this, new ActivePlayerControllerChangeEventArgs(playerControllerRepository.ActivePlayerController));
		playerControllerRepository.ActivePlayerControllerChange += PlayerControllerRepository_ActivePlayerControllerChange;
		// The handler has normally bound already. This only covers an override of the handler that
		// skips binding.
		if (this.Empire == null)
		{
			this.Bind((Empire)this.PlayerController.Empire);
		}
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		// A null controller passed through the handler unbinds and clears PlayerController without
		// a second code path.
		PlayerControllerRepository_ActivePlayerControllerChange(this, new ActivePlayerControllerChangeEventArgs(null));
		IGameService service = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService service2 = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
		service2.ActivePlayerControllerChange -= PlayerControllerRepository_ActivePlayerControllerChange;
		base.OnUnloadGame(game);
	}

	protected virtual void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
	{
		// Unbind runs only when a previous controller exists, and Bind only when the new one is
		// non-null, so a null argument leaves the panel fully unbound.
		if (this.PlayerController != null)
		{
			this.Unbind();
		}
		this.PlayerController = eventArgs.ActivePlayerController;
		if (this.PlayerController != null)
		{
			this.Bind((Empire)this.PlayerController.Empire);
		}
	}
}
