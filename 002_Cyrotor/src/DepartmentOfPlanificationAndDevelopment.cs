using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Endless.Fantasy;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The empire's boosters: bought out with their costs and activated on the empire or one of its cities, they hold their
/// effects' descriptors there for their duration, counted down at each turn's end.
/// It also buys the market's tradables and sells its resources there.
/// </summary>
[OrderProcessor(typeof(OrderBuyoutAndActivateBooster), "BuyoutAndActivateBooster")]
[OrderProcessor(typeof(OrderBuyoutTradable), "BuyoutTradable")]
[OrderProcessor(typeof(OrderBuyoutTradableUnit), "BuyoutTradableUnit")]
[OrderProcessor(typeof(OrderSelloutTradableResource), "SelloutTradableResource")]
public class DepartmentOfPlanificationAndDevelopment : Agency, IXmlSerializable
{
	private readonly List<Booster> boosters = new List<Booster>();

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	private IEventService eventService;

	public event EventHandler<BoosterCollectionChangeEventArgs> BoosterCollectionChange;

	/// <summary>
	/// Raised when an empire plan is unlocked (the code holds no empire plans yet).
	/// </summary>
	public event EventHandler<ConstructibleElementEventArgs> EmpirePlanUnlocked;

	public DepartmentOfPlanificationAndDevelopment(global::Empire empire)
		: base(empire)
	{
	}

	public Booster[] GetActiveBoosters()
	{
		return this.boosters.ToArray();
	}

	public Booster GetActiveBooster(StaticString boosterDefinitionName)
	{
		return this.boosters.FirstOrDefault(booster => booster.BoosterDefinition.Name == boosterDefinitionName);
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		IGameService gameService = Services.GetService<IGameService>();
		this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		this.eventService = Services.GetService<IEventService>();
		this.departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		base.Empire.RegisterPass("GameClientState_Turn_End", "UpdateBoosters", new Agency.Action(this.GameClientState_Turn_End_UpdateBoosters), new string[]
		{
			"ComputeCityPopulation"
		});
	}

	protected override void OnRelease()
	{
		foreach (Booster booster in this.boosters)
		{
			booster.Dispose();
		}

		this.boosters.Clear();
		base.OnRelease();
	}

	/// <summary>
	/// Counts the boosters down by one turn; those that run out leave their target.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_UpdateBoosters(string context, string name)
	{
		foreach (Booster booster in this.boosters.ToArray())
		{
			float remainingTime = booster.GetPropertyBaseValue(SimulationProperties.RemainingTime) - 1f;
			booster.SetPropertyBaseValue(SimulationProperties.RemainingTime, remainingTime);
			booster.Refresh(false);
			if (remainingTime > 0f)
			{
				continue;
			}

			this.boosters.Remove(booster);
			booster.Deactivate();
			if (this.BoosterCollectionChange != null)
			{
				this.BoosterCollectionChange(this, new BoosterCollectionChangeEventArgs(BoosterCollectionChangeAction.Remove, booster));
			}

			this.gameEntityRepositoryService.Unregister(booster.GUID);
			if (this.eventService != null)
			{
				this.eventService.Notify(new EventBoosterEnded(base.Empire, booster));
			}

			booster.Dispose();
		}

		yield break;
	}

	private bool TryGetBoosterTarget(OrderBuyoutAndActivateBooster order, BoosterDefinition boosterDefinition, out SimulationObjectWrapper target)
	{
		target = base.Empire as global::Empire;
		if (boosterDefinition.Target != BoosterDefinition.TargetType.City)
		{
			return true;
		}

		IGameEntity gameEntity;
		target = null;
		if (this.gameEntityRepositoryService.TryGetValue(order.TargetGUID, out gameEntity) && gameEntity is City && ((City)gameEntity).Empire == base.Empire)
		{
			target = (City)gameEntity;
		}

		return target != null;
	}

	private bool BuyoutAndActivateBoosterPreprocessor(OrderBuyoutAndActivateBooster order)
	{
		IDatabase<BoosterDefinition> boosterDefinitions = Databases.GetDatabase<BoosterDefinition>(false);
		BoosterDefinition boosterDefinition;
		SimulationObjectWrapper target;
		if (boosterDefinitions == null || !boosterDefinitions.TryGetValue(order.BoosterDefinitionName, out boosterDefinition) || !this.TryGetBoosterTarget(order, boosterDefinition, out target))
		{
			return false;
		}

		IConstructionCost[] costs = boosterDefinition.Costs;
		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			float cost = -DepartmentOfTheTreasury.GetProductionCostWithBonus(base.Empire.SimulationObject, boosterDefinition, costs[index]);
			if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(base.Empire, costs[index].ResourceName, ref cost))
			{
				return false;
			}
		}

		if (order.BoosterGameEntityGUID == 0UL)
		{
			order.BoosterGameEntityGUID = this.gameEntityRepositoryService.GenerateGUID();
		}

		return true;
	}

	private IEnumerator BuyoutAndActivateBoosterProcessor(OrderBuyoutAndActivateBooster order)
	{
		IDatabase<BoosterDefinition> boosterDefinitions = Databases.GetDatabase<BoosterDefinition>(false);
		BoosterDefinition boosterDefinition;
		SimulationObjectWrapper target;
		if (boosterDefinitions == null || !boosterDefinitions.TryGetValue(order.BoosterDefinitionName, out boosterDefinition) || !this.TryGetBoosterTarget(order, boosterDefinition, out target))
		{
			yield break;
		}

		IConstructionCost[] costs = boosterDefinition.Costs;
		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			float cost = -DepartmentOfTheTreasury.GetProductionCostWithBonus(base.Empire.SimulationObject, boosterDefinition, costs[index]);
			this.departmentOfTheTreasury.TryTransferResources(base.Empire, costs[index].ResourceName, cost);
		}

		this.ActivateBooster(boosterDefinition, target, order.BoosterGameEntityGUID);
		yield break;
	}

	/// <summary>
	/// Gives a booster's effects to its target: its transfers at once, then (unless instant) the booster active for its
	/// duration, or the duration of the one already active on the target renewed.
	/// </summary>
	public void ActivateBooster(BoosterDefinition boosterDefinition, SimulationObjectWrapper target, GameEntityGUID boosterGameEntityGUID)
	{
		for (int index = 0; boosterDefinition.Effects != null && index < boosterDefinition.Effects.Length; index++)
		{
			BoosterEffect effect = boosterDefinition.Effects[index];
			if (effect.Transfer == null || !Booster.CheckPrerequisites(effect, base.Empire as global::Empire))
			{
				continue;
			}

			for (int transferIndex = 0; transferIndex < effect.Transfer.Length; transferIndex++)
			{
				this.departmentOfTheTreasury.TryTransferResources(target, effect.Transfer[transferIndex].ResourceName, (float)effect.Transfer[transferIndex].Amount);
			}
		}

		if (boosterDefinition.BoosterType == BoosterDefinition.Type.Instant)
		{
			return;
		}

		Booster booster = this.GetActiveBooster(boosterDefinition.Name);
		if (booster != null && booster.Target == target)
		{
			float remainingTime = booster.GetPropertyBaseValue(SimulationProperties.RemainingTime);
			remainingTime = (boosterDefinition.BoosterType == BoosterDefinition.Type.DelayingTime) ? remainingTime + boosterDefinition.Duration : boosterDefinition.Duration;
			booster.SetPropertyBaseValue(SimulationProperties.RemainingTime, remainingTime);
			booster.Refresh(false);
			return;
		}

		booster = new Booster(boosterDefinition, boosterGameEntityGUID, target, base.Empire as global::Empire);
		booster.Activate();
		this.boosters.Add(booster);
		this.gameEntityRepositoryService.Register(booster);
		if (this.BoosterCollectionChange != null)
		{
			this.BoosterCollectionChange(this, new BoosterCollectionChangeEventArgs(BoosterCollectionChangeAction.Add, booster));
		}

		if (this.eventService != null)
		{
			this.eventService.Notify(new EventBoosterStarted(base.Empire, booster));
		}
	}

	#region Market

	private ITradeManagementService TradeManagementService
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			return gameService.Game.Services.GetService<ITradeManagementService>();
		}
	}

	/// <summary>
	/// A tradable on sale and not kept from this empire is bought with money the empire has: the server sets the price
	/// and the category's new tendency.
	/// </summary>
	private bool BuyoutTradablePreprocessor(OrderBuyoutTradable order)
	{
		ITradable tradable;
		if (!this.TradeManagementService.TryReserveTradable(order.TradableUID, order.Quantity, out tradable) || (tradable.EmpireExclusionBits & (1 << base.Empire.Index)) != 0)
		{
			return false;
		}
		float price = tradable.GetPriceWithSalesTaxes(TradableTransactionType.Buyout, base.Empire as global::Empire, order.Quantity);
		float amount = -price;
		if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(base.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref amount))
		{
			return false;
		}
		order.Price = price;
		order.UpdatedTradableCategoryTendency = this.TradeManagementService.UpdateTendency(tradable.TradableCategoryDefinition, order.Quantity);
		return true;
	}

	private IEnumerator BuyoutTradableProcessor(OrderBuyoutTradable order)
	{
		return this.Buyout(order);
	}

	private bool BuyoutTradableUnitPreprocessor(OrderBuyoutTradableUnit order)
	{
		return this.BuyoutTradablePreprocessor(order);
	}

	/// <summary>
	/// The bought unit goes to the destination city (the main city when none is named).
	/// </summary>
	private IEnumerator BuyoutTradableUnitProcessor(OrderBuyoutTradableUnit order)
	{
		IGameEntity destination;
		if (this.gameEntityRepositoryService.TryGetValue(order.Destination, out destination) && destination is City)
		{
			return this.Buyout(order, destination);
		}
		return this.Buyout(order);
	}

	private IEnumerator Buyout(OrderBuyoutTradable order, params object[] parameters)
	{
		global::Empire empire = base.Empire as global::Empire;
		ITradeManagementService tradeManagementService = this.TradeManagementService;
		ITradable tradable;
		if (tradeManagementService.TryGetTradableByUID(order.TradableUID, out tradable) && tradeManagementService.TryConsumeTradableAndAllocateTo(order.TradableUID, order.Quantity, empire, parameters))
		{
			this.departmentOfTheTreasury.TryTransferResources(base.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, -order.Price);
			tradeManagementService.SetTendency(tradable.TradableCategoryDefinition.Name, order.UpdatedTradableCategoryTendency);
			tradeManagementService.NotifyTradableTransactionComplete(TradableTransactionType.Buyout, empire, tradable, order.Quantity, order.Price);
		}
		yield break;
	}

	/// <summary>
	/// A quantity of a resource that the empire has is sold: the server sets the price and the category's new tendency.
	/// </summary>
	private bool SelloutTradableResourcePreprocessor(OrderSelloutTradableResource order)
	{
		TradableCategoryDefinition tradableCategoryDefinition;
		float amount = -order.Quantity;
		if (order.Quantity <= 0f || !Databases.GetDatabase<TradableCategoryDefinition>(false).TryGetValue("TradableResource" + order.ResourceName, out tradableCategoryDefinition) || !this.departmentOfTheTreasury.IsTransferOfResourcePossible(base.Empire, order.ResourceName, ref amount))
		{
			return false;
		}
		order.Price = TradableResource.GetPriceWithSalesTaxes(order.ResourceName, TradableTransactionType.Sellout, base.Empire as global::Empire, order.Quantity);
		order.UpdatedTradableCategoryTendency = this.TradeManagementService.UpdateTendency(tradableCategoryDefinition, -order.Quantity);
		return true;
	}

	private IEnumerator SelloutTradableResourceProcessor(OrderSelloutTradableResource order)
	{
		global::Empire empire = base.Empire as global::Empire;
		ITradeManagementService tradeManagementService = this.TradeManagementService;
		if (this.departmentOfTheTreasury.TryTransferResources(base.Empire, order.ResourceName, -order.Quantity))
		{
			Tradable tradable = tradeManagementService.CreateNewTradableResources(order.ResourceName, order.Quantity);
			this.departmentOfTheTreasury.TryTransferResources(base.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, order.Price);
			tradeManagementService.SetTendency(tradable.TradableCategoryDefinition.Name, order.UpdatedTradableCategoryTendency);
			tradeManagementService.NotifyTradableTransactionComplete(TradableTransactionType.Sellout, empire, tradable, order.Quantity, order.Price);
		}
		yield break;
	}

	#endregion

	/// <summary>
	/// A constructible of the planification (boosters, empire plans).
	/// </summary>
	public abstract class ConstructibleElement : global::ConstructibleElement
	{
	}
}
