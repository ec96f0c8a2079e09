/*
 * Server turn phase that opens a new turn. RunAsync first runs the begin-of-turn hooks of the
 * trade, season, quest and diplomacy services. In multiplayer session modes it then replicates
 * marketplace units added this turn through the "server" player controller. Next it runs each
 * empire's "GameServerState_Turn_Begin" passes, waits four frames and keeps waiting while the
 * server has pending orders. Run steps the coroutine on every call and moves to
 * GameServerState_Turn_CheckForGameEndingConditions once it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;

public class GameServerState_Turn_Begin : GameServerState
{
	private Coroutine coroutine;

	public GameServerState_Turn_Begin(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		base.GameServer.GetPlayerControllerById("server").PostOrder(new OrderDebugInfo("GameServerState.Begin", new string[]
		{
			"ServerState",
			"Turn_Begin",
			"Begin"
		}));
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	public override void End(bool abort)
	{
		// Cleared so the coroutine is not kept once the state ends.
		this.coroutine = null;
		base.End(abort);
	}

	public override void Run()
	{
		base.Run();
		// Stepping happens before the IsFinished check, so the call in which the coroutine
		// completes also posts the state change.
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			base.GameServer.PostStateChange(typeof(GameServerState_Turn_CheckForGameEndingConditions), new object[0]);
		}
	}

	/// <summary>
	/// Posts replication orders for marketplace units first placed on the market this turn,
	/// followed by a marketplace refresh.
	/// </summary>
	private void SendUpdatedTradablesCollection(ITradeManagementService tradeManagementService)
	{
		IPlayerControllerRepositoryService service = base.GameServer.Game.Services.GetService<IPlayerControllerRepositoryService>();
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = service as IPlayerControllerRepositoryControl;
		// Without the repository control or the server controller, no orders are posted at all.
		if (playerControllerRepositoryControl == null)
		{
			return;
		}
		PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
		if (playerControllerById == null)
		{
			return;
		}
		List<ITradable> tradables;
		// Hero and hero-exclusive tradables are merged into the neutral list only when the neutral
		// list is obtained; otherwise only the refresh is posted.
		if (tradeManagementService.TryGetTradables(TradableUnit.ReadOnlyNeutral, out tradables))
		{
			List<ITradable> otherTradables;
			if (tradeManagementService.TryGetTradables(TradableUnit.ReadOnlyHero, out otherTradables))
			{
				tradables.AddRange(otherTradables);
			}
			if (tradeManagementService.TryGetTradables(TradableUnit.ReadOnlyHeroExclusive, out otherTradables))
			{
				tradables.AddRange(otherTradables);
			}
			List<Unit> units = new List<Unit>();
			List<UnitDesign> unitDesigns = new List<UnitDesign>();
			for (int i = 0; i < tradables.Count; i++)
			{
				TradableUnit tradableUnit = tradables[i] as TradableUnit;
				// Only units placed on the market in the current turn are replicated; earlier ones
				// are skipped.
				if (tradableUnit.TurnWhenFirstPlacedOnMarket == base.GameServer.Game.Turn)
				{
					Unit unit;
					if (tradeManagementService.TryRetrieveUnit(tradableUnit.GameEntityGUID, out unit))
					{
						units.Add(unit);
						// Designs are deduplicated: three new units sharing one design yield one
						// design order and one units order listing all three.
						if (!unitDesigns.Contains(unit.UnitDesign))
						{
							unitDesigns.Add(unit.UnitDesign);
						}
					}
				}
			}
			if (units.Count > 0)
			{
				if (unitDesigns.Count > 0)
				{
					for (int j = 0; j < unitDesigns.Count; j++)
					{
						if (unitDesigns[j] is UnitProfile)
						{
							// UnitProfile designs get their own order type; all other designs use
							// the generic design order.
							playerControllerById.PostOrder(new OrderReplicateMarketplaceUnitProfile(unitDesigns[j] as UnitProfile));
						}
						else
						{
							playerControllerById.PostOrder(new OrderReplicateMarketplaceUnitDesign(unitDesigns[j]));
						}
					}
				}
				// The design orders are posted before the units order that uses them.
				playerControllerById.PostOrder(new OrderReplicateMarketplaceUnits(units));
			}
		}
		// The refresh is posted on every call that gets past the controller checks, even when
		// nothing was replicated.
		playerControllerById.PostOrder(new OrderRefreshMarketplace());
	}

	private IEnumerator RunAsync()
	{
		ITradeManagementService tradeManagementService = base.GameServer.Game.GetService<ITradeManagementService>();
		if (tradeManagementService != null)
		{
			// Within the trade service, Collect runs before OnBeginTurn.
			tradeManagementService.Collect();
			tradeManagementService.OnBeginTurn();
		}
		ISeasonService seasonService = base.GameServer.Game.GetService<ISeasonService>();
		SeasonManager seasonManager = seasonService as SeasonManager;
		if (seasonManager != null)
		{
			seasonManager.OnBeginTurn();
		}
		IQuestManagementService questManagementService = base.GameServer.Game.GetService<IQuestManagementService>();
		QuestManager questManager = questManagementService as QuestManager;
		if (questManager != null)
		{
			questManager.OnBeginTurn();
		}
		IDiplomacyControl diplomacyControl = base.GameServer.Game.GetService<IDiplomacyService>() as IDiplomacyControl;
		if (diplomacyControl != null)
		{
			diplomacyControl.OnServerBeginTurn();
		}
		switch (base.GameServer.Session.SessionMode)
		{
		// Single-player sessions skip marketplace replication.
		case SessionMode.SinglePlayer:
			break;
		case SessionMode.Private:
		case SessionMode.Protected:
		case SessionMode.Public:
			if (tradeManagementService != null)
			{
				this.SendUpdatedTradablesCollection(tradeManagementService);
			}
			break;
		}
		foreach (Empire empire in base.GameServer.Game.Empires)
		{
			yield return empire.DoPasses("GameServerState_Turn_Begin");
		}
		// Four frames pass before pending orders are checked; the loop then yields one frame at a
		// time until no orders remain.
		yield return Coroutine.WaitForNumberOfFrames(4u);
		while (base.GameServer.HasPendingOrders)
		{
			yield return null;
		}
		yield break;
	}
}
