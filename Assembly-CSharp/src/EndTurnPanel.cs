/*
 * The end-turn button with the turn number. It registers a can-execute validator on the end-turn
 * service that refuses while a battle holds the user lock (UserBattleLock, set by the battle
 * panel); the button is enabled while the service says the turn can end, and a click asks the
 * service to end the turn.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// Overlay panel that ends the turn.
/// </summary>
public class EndTurnPanel : GuiPanel
{
	public AgeTransform EndTurnButton;
	public AgePrimitiveLabel TurnValue;

	private IEndTurnService endTurnService;
	private bool userBattleLock;

	public bool UserBattleLock
	{
		get
		{
			return this.userBattleLock;
		}
		set
		{
			this.userBattleLock = value;
			this.RefreshContent();
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.endTurnService == null)
		{
			return;
		}
		this.TurnValue.Text = (this.endTurnService.Turn + 1).ToString();
		this.EndTurnButton.Enable = this.endTurnService.CanEndTurn();
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.endTurnService = Services.GetService<IEndTurnService>();
		this.endTurnService.RegisterCanExecuteValidator(this.CanExecuteEndTurn);
		this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
	}

	protected override void OnUnloadGame(IGame game)
	{
		if (this.endTurnService != null)
		{
			this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			this.endTurnService.UnregisterCanExecuteValidator(this.CanExecuteEndTurn);
			this.endTurnService = null;
		}
		this.userBattleLock = false;
		base.OnUnloadGame(game);
	}

	private bool CanExecuteEndTurn()
	{
		return !this.userBattleLock;
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}

	private void OnEndTurnCB(GameObject obj)
	{
		if (this.endTurnService != null && this.endTurnService.TryToEndTurn())
		{
			this.EndTurnButton.Enable = false;
		}
	}
}
