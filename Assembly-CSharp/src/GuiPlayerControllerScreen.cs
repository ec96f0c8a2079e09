/*
 * Base screen bound to the active player's empire, with the same wait, subscribe and unsubscribe
 * sequence as the player-controller panel. Game load waits frame by frame until an active
 * controller exists, binds its empire and follows later changes. Game unload pushes a null
 * controller through the handler to unbind before it unsubscribes. Cancel requests first give a
 * right click to the notification list and otherwise return to the game world screen. When shown,
 * the screen realigns its optional title buttons.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class GuiPlayerControllerScreen : GuiScreen
{
	/// <summary>
	/// Optional. When set, it is realigned each time the screen is shown.
	/// </summary>
	public ButtonAligner TitleGroup;

	public Empire Empire { get; private set; }

	public PlayerController PlayerController { get; private set; }

	public virtual void Bind(Empire empire)
	{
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

	public override bool HandleCancelRequest()
	{
		// A right click is first offered to the notification list. If the list does not consume
		// it, or the cancel came from something else, the game world screen is shown instead. The
		// method therefore always returns true.
		bool result = false;
		if (Input.GetMouseButtonDown(1))
		{
			result = base.GuiService.GetGuiPanel<NotificationListPanel>().HandleRightClick();
		}
		if (!result)
		{
			((Cyrotor.Unity.Gui.GuiPanel)base.GuiService.GetGuiPanel<GameWorldScreen>()).Show(new object[0]);
			result = true;
		}
		return result;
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
		if (this.Empire == null)
		{
			this.Bind((Empire)this.PlayerController.Empire);
		}
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (TitleGroup != null)
		{
			TitleGroup.Align();
		}
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		// A null controller makes the handler unbind without binding anything new.
		PlayerControllerRepository_ActivePlayerControllerChange(this, new ActivePlayerControllerChangeEventArgs(null));
		IGameService service = Services.GetService<IGameService>();
		IPlayerControllerRepositoryService service2 = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
		service2.ActivePlayerControllerChange -= PlayerControllerRepository_ActivePlayerControllerChange;
		base.OnUnloadGame(game);
	}

	protected virtual void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
	{
		// Unbind only when a controller was held before, and bind only when the new one exists, so
		// a null argument just clears the state.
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
