/*
 * Keeps a modal panel bound to the empire of whichever player controller is currently active. On
 * game load it waits one frame at a time until the repository reports an active controller, then
 * runs the change handler, subscribes for later changes and binds once more. On unload it unbinds,
 * clears the controller and unsubscribes. Subclasses override Bind and Unbind to attach their own
 * data to the empire.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class GuiPlayerControllerModalPanel : GuiModalPanel
{
	public Empire Empire { get; private set; }

	public PlayerController PlayerController { get; private set; }

	public virtual void Bind(Empire empire)
	{
		// There is no same-empire check, so binding the empire already held still runs Unbind
		// first and then sets it again.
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
		// The handler is run directly for the controller that already exists, because the event
		// only reports later changes.
		PlayerControllerRepository_ActivePlayerControllerChange(this, new ActivePlayerControllerChangeEventArgs(playerControllerRepository.ActivePlayerController));
		playerControllerRepository.ActivePlayerControllerChange += PlayerControllerRepository_ActivePlayerControllerChange;
		// The handler has already bound this empire, so this call runs Unbind and Bind again for
		// the same empire.
		this.Bind((Empire)this.PlayerController.Empire);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.Unbind();
		this.PlayerController = null;
		IGameService service = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService service2 = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
		service2.ActivePlayerControllerChange -= PlayerControllerRepository_ActivePlayerControllerChange;
		base.OnUnloadGame(game);
	}

	protected virtual void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
	{
		this.Unbind();
		this.PlayerController = eventArgs.ActivePlayerController;
		this.Bind((Empire)this.PlayerController.Empire);
	}
}
