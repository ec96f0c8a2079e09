/*
 * Leader panel for a single army. Bind hands the army to the base panel and keeps it, and Unbind
 * clears it. The player-controller service, fetched when a game loads, lets a hero choice be
 * posted as an order for the active player.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using UnityEngine;

public class ArmyCommanderPanel : LeaderBasePanel
{
    private IPlayerControllerRepositoryService playerControllerRepositoryService;

	public Army Army { get; private set; }

	public PlayerController ActivePlayerController
	{
		get
		{
			// Null before OnLoadGame has run and again after OnUnloadGame, so callers outside a
			// loaded game get null.
			if (this.playerControllerRepositoryService == null)
			{
				return null;
			}
			return this.playerControllerRepositoryService.ActivePlayerController;
		}
	}

	public void Bind(Army army)
	{
		base.Bind(army);
		this.Army = army;
	}

	public override void Unbind()
	{
		base.Unbind();

		if (this.Army != null)
		{
			this.Army = null;
		}
	}

	protected override bool CheckLeaderAbility(Unit unit)
	{
		return !(unit == null);
	}

	protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
		yield break;
	}

    protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.playerControllerRepositoryService = null;
		base.OnUnloadGame(game);
	}

	private void ValidateHeroChoice(Unit hero)
	{
        // The order carries the army's empire index, the hero's GUID and the army's GUID, so Army
        // must be bound when this runs.
        OrderChangeHeroAssignment order = new OrderChangeHeroAssignment(this.Army.Empire.Index, hero.GUID, this.Army.GUID);
		playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
	}
}
