/*
 * Shows one status line for each major empire in the game. OnLoadGame waits until an active player
 * controller exists, records it, subscribes to controller changes and creates the empire list;
 * OnUnloadGame undoes each of these steps. RefreshContent runs on every show. It rebuilds the list
 * from the game's empires, keeping only MajorEmpire instances, and SetupPlayerLine gives each row
 * its empire along with the active player's empire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeaturePlayersStatus : GuiPanelFeature
{
	public AgeTransform PlayerStatusLineContainer;

	public Transform PlayerStatusLinePrefab;

	/// <summary>
	/// This list is created in OnLoadGame, so RefreshContent needs a loaded game.
	/// </summary>
	private List<Empire> relevantEmpires;

	public PlayerController PlayerController { get; private set; }

	public override StaticString InternalName
	{
		get
		{
			return "PlayersStatus";
		}
		protected set
		{
		}
	}

	public void RefreshContent()
	{
		// The list is refilled on every call so the rows follow the game's current empires.
		this.relevantEmpires.Clear();
		Empire[] empires = (base.Game as Game).Empires;
		for (int i = 0; i < empires.Length; i++)
		{
			if (empires[i] is MajorEmpire)
			{
				this.relevantEmpires.Add(empires[i]);
			}
		}
		// The height is reset before the rows are reserved and refreshed, and ArrangeChildren then
		// lays them out.
		this.PlayerStatusLineContainer.Height = 0f;
		this.PlayerStatusLineContainer.ReserveChildren(this.relevantEmpires.Count, this.PlayerStatusLinePrefab, "Player");
		this.PlayerStatusLineContainer.RefreshChildrenIList<Empire>(this.relevantEmpires, new AgeTransform.RefreshTableItem<Empire>(this.SetupPlayerLine), true, false);
		this.PlayerStatusLineContainer.ArrangeChildren();
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		// The coroutine yields one frame at a time until the repository has an active controller.
		while (playerControllerRepository.ActivePlayerController == null)
		{
			yield return null;
		}
		// The handler is called directly once so PlayerController is set before any change event
		// arrives.
		this.PlayerControllerRepository_ActivePlayerControllerChange(this, new ActivePlayerControllerChangeEventArgs(playerControllerRepository.ActivePlayerController));
		playerControllerRepository.ActivePlayerControllerChange += this.PlayerControllerRepository_ActivePlayerControllerChange;
		this.PlayerController = playerControllerRepository.ActivePlayerController;
		this.relevantEmpires = new List<Empire>();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.relevantEmpires.Clear();
		this.relevantEmpires = null;
		this.PlayerStatusLineContainer.DestroyAllChildren();
		// Passing null clears PlayerController before the handler is unsubscribed.
		this.PlayerControllerRepository_ActivePlayerControllerChange(this, new ActivePlayerControllerChangeEventArgs(null));
        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		playerControllerRepository.ActivePlayerControllerChange -= this.PlayerControllerRepository_ActivePlayerControllerChange;
		base.OnUnloadGame(game);
	}

	protected virtual void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
	{
		this.PlayerController = eventArgs.ActivePlayerController;
	}

	private void SetupPlayerLine(AgeTransform tableItem, Empire empire, int index)
	{
		FeaturePlayerStatusItem playerStatusItem = tableItem.GetComponent<FeaturePlayerStatusItem>();
		// The active player's empire, cast to Empire, goes in as the second argument of every row
		// refresh.
		playerStatusItem.RefreshContent(empire, this.PlayerController.Empire as Empire, base.GuiService.GuiPanelHelper);
	}
}
