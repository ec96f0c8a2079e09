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
/// </summary>
[OrderProcessor(typeof(OrderBuyoutAndActivateBooster), "BuyoutAndActivateBooster")]
public class DepartmentOfPlanificationAndDevelopment : Agency, IXmlSerializable
{
	private readonly List<Booster> boosters = new List<Booster>();

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	private IEventService eventService;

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
			yield break;
		}

		Booster booster = this.GetActiveBooster(boosterDefinition.Name);
		if (booster != null && booster.Target == target)
		{
			float remainingTime = booster.GetPropertyBaseValue(SimulationProperties.RemainingTime);
			remainingTime = (boosterDefinition.BoosterType == BoosterDefinition.Type.DelayingTime) ? remainingTime + boosterDefinition.Duration : boosterDefinition.Duration;
			booster.SetPropertyBaseValue(SimulationProperties.RemainingTime, remainingTime);
			booster.Refresh(false);
			yield break;
		}

		booster = new Booster(boosterDefinition, order.BoosterGameEntityGUID, target, base.Empire as global::Empire);
		booster.Activate();
		this.boosters.Add(booster);
		this.gameEntityRepositoryService.Register(booster);
		if (this.eventService != null)
		{
			this.eventService.Notify(new EventBoosterStarted(base.Empire, booster));
		}
	}

	/// <summary>
	/// A constructible of the planification (boosters, empire plans).
	/// </summary>
	public abstract class ConstructibleElement : global::ConstructibleElement
	{
	}
}
