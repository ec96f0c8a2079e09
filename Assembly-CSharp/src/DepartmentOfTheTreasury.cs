using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// The empire's resources: the stocks of each resource (simulation properties of the empire and of its cities, named by
/// the ResourceDefinition rows), their transfers, the costs of constructibles, and each turn the stocks changed by the
/// net value (output less upkeep) that the simulation computes.
/// </summary>
[OrderProcessor(typeof(OrderTransferResources), "TransferResources")]
public class DepartmentOfTheTreasury : Agency
{
	private IDatabase<ResourceDefinition> resourceDefinitions;

	public DepartmentOfTheTreasury(global::Empire empire) : base(empire)
	{
	}

	/// <summary>
	/// Raised when a stock changes by a transfer or by the turn's collection.
	/// </summary>
	public event EventHandler<ResourcePropertyChangeEventArgs> ResourcePropertyChange;

	private IDatabase<ResourceDefinition> ResourceDefinitions
	{
		get
		{
			if (this.resourceDefinitions == null)
			{
				this.resourceDefinitions = Databases.GetDatabase<ResourceDefinition>(false);
			}
			return this.resourceDefinitions;
		}
	}

	/// <summary>
	/// Checks the prerequisites of a constructible on a context (an empire, a city, a unit...): those of the kinds
	/// named by the flags (Prerequisite, Discard...), or all of them when no flag is given.
	/// </summary>
	public static bool CheckConstructiblePrerequisites(SimulationObjectWrapper context, ConstructibleElement constructibleElement, params string[] flags)
	{
		List<StaticString> failureFlags = null;
		return DepartmentOfTheTreasury.CheckConstructiblePrerequisites(context, constructibleElement, ref failureFlags, flags);
	}

	public static bool CheckConstructiblePrerequisites(SimulationObjectWrapper context, ConstructibleElement constructibleElement, ref List<StaticString> failureFlags, params string[] flags)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}
		return DepartmentOfTheTreasury.CheckConstructiblePrerequisites(context.SimulationObject, constructibleElement, ref failureFlags, flags);
	}

	public static bool CheckConstructiblePrerequisites(SimulationObject context, ConstructibleElement constructibleElement, params string[] flags)
	{
		List<StaticString> failureFlags = null;
		return DepartmentOfTheTreasury.CheckConstructiblePrerequisites(context, constructibleElement, ref failureFlags, flags);
	}

	public static bool CheckConstructiblePrerequisites(SimulationObject context, ConstructibleElement constructibleElement, ref List<StaticString> failureFlags, params string[] flags)
	{
		// No constructible (a resource without a booster of its name, as ResourceGuiStock looks it up) meets none.
		if (constructibleElement == null)
		{
			return false;
		}
		bool prerequisitesMet = true;
		Prerequisite[] prerequisites = constructibleElement.Prerequisites;
		for (int index = 0; prerequisites != null && index < prerequisites.Length; index++)
		{
			if (!prerequisites[index].Check(context))
			{
				prerequisitesMet = false;
				if (failureFlags != null)
				{
					failureFlags.Add(ConstructionFlags.Prerequisite);
				}
			}
		}
		return prerequisitesMet;
	}

	/// <summary>
	/// The cost of a constructible in one resource (or the given cost) on a context, with the context's bonuses.
	/// </summary>
	public static float GetProductionCostWithBonus(SimulationObject context, ConstructibleElement constructibleElement, StaticString resourceName)
	{
		if (constructibleElement == null || constructibleElement.Costs == null)
		{
			return 0f;
		}
		float total = 0f;
		for (int index = 0; index < constructibleElement.Costs.Length; index++)
		{
			if (constructibleElement.Costs[index].ResourceName == resourceName)
			{
				total += DepartmentOfTheTreasury.GetProductionCostWithBonus(context, constructibleElement, constructibleElement.Costs[index]);
			}
		}
		return total;
	}

	public static float GetProductionCostWithBonus(SimulationObject context, ConstructibleElement constructibleElement, IConstructionCost constructionCost)
	{
		if (constructionCost == null)
		{
			return 0f;
		}
		return constructionCost.GetValue(context);
	}

	/// <summary>
	/// The money it costs to buy out the rest of a construction.
	/// </summary>
	public static float GetBuyoutCostWithBonus(City city, Construction construction)
	{
		if (construction == null || construction.ConstructibleElement == null || construction.ConstructibleElement.Costs == null)
		{
			return 0f;
		}
		float remaining = 0f;
		IConstructionCost[] costs = construction.ConstructibleElement.Costs;
		for (int index = 0; index < costs.Length; index++)
		{
			if (costs[index].Instant)
			{
				continue;
			}
			float value = DepartmentOfTheTreasury.GetProductionCostWithBonus(city, construction.ConstructibleElement, costs[index]);
			if (index < construction.CurrentConstructionStock.Length)
			{
				value -= construction.CurrentConstructionStock[index].Stock;
			}
			remaining += Math.Max(0f, DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.Resources.EmpireMoney, costs[index].ResourceName, value, city.Empire));
		}
		remaining *= 1f + construction.ConstructibleElement.BuyoutCostModifier;
		return DepartmentOfTheTreasury.ComputeCostWithReduction(city.Empire, remaining, construction.ConstructibleElement.Name, CostReduction.ReductionType.Buyout);
	}

	/// <summary>
	/// The money it costs to fill the city's growth stock up to its next population point.
	/// </summary>
	public static float GetPopulationBuyOutCost(City city)
	{
		float population = city.GetPropertyValue(SimulationProperties.Population);
		float growthMin;
		float growthMax;
		city.Empire.GetAgency<DepartmentOfTheInterior>().GetGrowthLimits(population, out growthMin, out growthMax);
		float neededGrowth = Math.Max(0f, growthMax - city.GetPropertyValue(SimulationProperties.CityGrowthStock));
		return DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.Resources.EmpireMoney, DepartmentOfTheTreasury.Resources.CityGrowth, neededGrowth, city.Empire);
	}

	/// <summary>
	/// Converts an amount of a resource (or of the cost of an action) into another resource with the
	/// ResourceConverterDefinition rows; an amount with no converter keeps its value.
	/// </summary>
	public static float ConvertCostsTo(StaticString toResourceName, StaticString fromName, float value, Cyrotor.Unity.Game.Empire empire)
	{
		IDatabase<ResourceConverterDefinition> database = Databases.GetDatabase<ResourceConverterDefinition>(false);
		ResourceConverterDefinition converter;
		if (database != null && database.TryGetValue(fromName, out converter) && converter.ToConverters != null)
		{
			for (int index = 0; index < converter.ToConverters.Length; index++)
			{
				if (converter.ToConverters[index].To == toResourceName && converter.ToConverters[index].Modifier != null)
				{
					return value * converter.ToConverters[index].Modifier.Value;
				}
			}
		}
		return value;
	}

	/// <summary>
	/// Applies the empire's cost reductions of the given kind to a cost: each CostReduction row named by the cost (or
	/// by the kind) lowers it by the empire's property of the same name, a ratio.
	/// </summary>
	public static float ComputeCostWithReduction(Cyrotor.Unity.Game.Empire empire, float cost, StaticString costName, CostReduction.ReductionType reductionType)
	{
		IDatabase<CostReduction> database = Databases.GetDatabase<CostReduction>(false);
		SimulationObject simulationObject = empire.SimulationObject;
		CostReduction reduction;
		if (database != null && database.TryGetValue(costName + reductionType.ToString(), out reduction))
		{
			float ratio = simulationObject.GetPropertyValue(reduction.Name);
			cost *= Math.Max(0f, 1f - ratio);
		}
		return cost;
	}

	/// <summary>
	/// The money it costs to heal the given units to full health.
	/// </summary>
	public ConstructionCost[] GetUnitHealCost(Unit[] units)
	{
		float cost = 0f;
		for (int index = 0; index < units.Length; index++)
		{
			float missingHealth = units[index].GetPropertyValue(SimulationProperties.MaximumHealth) - units[index].GetPropertyValue(SimulationProperties.Health);
			cost += Math.Max(0f, missingHealth);
		}
		cost = DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.Resources.EmpireMoney, SimulationProperties.Health, cost, base.Empire);
		return new ConstructionCost[] { new ConstructionCost(DepartmentOfTheTreasury.Resources.EmpireMoney, cost, true) };
	}

	/// <summary>
	/// Whether the empire's stocks hold every cost (all of them paid at once).
	/// </summary>
	public bool CanAfford(ConstructionCost[] costs)
	{
		if (costs == null)
		{
			return true;
		}
		SimulationObject empireObject = base.Empire.SimulationObject;
		for (int index = 0; index < costs.Length; index++)
		{
			float amount = -costs[index].GetValue(empireObject);
			if (!this.IsTransferOfResourcePossible(empireObject, costs[index].ResourceName, ref amount))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Whether the context (a city or the empire) can pay the instant costs of a constructible now.
	/// </summary>
	public bool CheckConstructibleInstantCosts(SimulationObjectWrapper context, ConstructibleElement constructibleElement)
	{
		if (constructibleElement == null || constructibleElement.Costs == null)
		{
			return true;
		}
		for (int index = 0; index < constructibleElement.Costs.Length; index++)
		{
			IConstructionCost cost = constructibleElement.Costs[index];
			if (!cost.Instant)
			{
				continue;
			}
			float amount = -DepartmentOfTheTreasury.GetProductionCostWithBonus(context.SimulationObject, constructibleElement, cost);
			if (!this.IsTransferOfResourcePossible(context.SimulationObject, cost.ResourceName, ref amount))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The strategic resource the empire's faction has affinity with (the faction's AffinityStrategicResource), if any.
	/// </summary>
	public ResourceDefinition GetAffinityStrategicResource()
	{
		SimulationObject empireObject = base.Empire.SimulationObject;
		foreach (ResourceDefinition resourceDefinition in this.ResourceDefinitions.GetValues())
		{
			if (resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic && empireObject.Tags.Contains("Affinity" + resourceDefinition.Name))
			{
				return resourceDefinition;
			}
		}
		return null;
	}

	public bool TryGetResourceStockValue(SimulationObject location, StaticString resourceName, out float value, bool silent = true)
	{
		ResourceLocationDefinition resourceLocation;
		value = 0f;
		if (!this.TryGetResourceLocation(location, resourceName, out resourceLocation, silent))
		{
			return false;
		}
		value = location.GetPropertyValue(this.GetStockPropertyName(resourceName, resourceLocation));
		return true;
	}

	public bool TryGetNetResourceValue(SimulationObject location, StaticString resourceName, out float value, bool silent = true)
	{
		ResourceLocationDefinition resourceLocation;
		value = 0f;
		if (!this.TryGetResourceLocation(location, resourceName, out resourceLocation, silent))
		{
			return false;
		}
		value = location.GetPropertyValue(this.GetNetPropertyName(resourceName, resourceLocation));
		return true;
	}

	/// <summary>
	/// Whether adding amount (negative: spending) to the stock keeps it at or above its minimum; amount is cut down so
	/// that the stock does not pass its maximum, when the location has one.
	/// </summary>
	public bool IsTransferOfResourcePossible(SimulationObject location, StaticString resourceName, ref float amount)
	{
		ResourceLocationDefinition resourceLocation;
		if (!this.TryGetResourceLocation(location, resourceName, out resourceLocation, true))
		{
			return false;
		}
		float stock = location.GetPropertyValue(this.GetStockPropertyName(resourceName, resourceLocation));
		float minimum = 0f;
		if (resourceLocation != null && location.ContainsProperty(resourceLocation.MinimumResourceStockPropertyName))
		{
			minimum = location.GetPropertyValue(resourceLocation.MinimumResourceStockPropertyName);
		}
		if (stock + amount < minimum)
		{
			return false;
		}
		if (resourceLocation != null && location.ContainsProperty(resourceLocation.MaximumResourceStockPropertyName))
		{
			float maximum = location.GetPropertyValue(resourceLocation.MaximumResourceStockPropertyName);
			if (amount > 0f && stock + amount > maximum)
			{
				amount = Math.Max(0f, maximum - stock);
			}
		}
		return true;
	}

	/// <summary>
	/// Adds amount to the stock of the resource at the location (a negative amount spends); refused, with nothing
	/// changed, when the stock would fall below its minimum.
	/// </summary>
	public bool TryTransferResources(SimulationObject location, StaticString resourceName, float amount)
	{
		if (!this.IsTransferOfResourcePossible(location, resourceName, ref amount))
		{
			return false;
		}
		ResourceLocationDefinition resourceLocation;
		this.TryGetResourceLocation(location, resourceName, out resourceLocation, true);
		StaticString stockPropertyName = this.GetStockPropertyName(resourceName, resourceLocation);
		location.SetPropertyBaseValue(stockPropertyName, location.GetPropertyBaseValue(stockPropertyName) + amount);
		location.Refresh(true);
		this.OnResourcePropertyChange(resourceName, stockPropertyName, location);
		return true;
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		base.Empire.RegisterPass("GameClientState_Turn_End", "CollectResources", new Agency.Action(this.GameClientState_Turn_End_CollectResources), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "BailiffWarning", new Agency.Action(this.GameClientState_Turn_Begin_BailiffWarning), new string[0]);
		base.Empire.RegisterPass("GameServerState_Bailiff", "Seizure", new Agency.Action(this.GameServerState_Bailiff_Seizure), new string[0]);
	}

	/// <summary>
	/// An empire whose money stock and net income fall short at the turn's start is warned: the bailiff seizes at its end.
	/// </summary>
	private IEnumerator GameClientState_Turn_Begin_BailiffWarning(string context, string name)
	{
		if (this.IsMoneyShort())
		{
			Services.GetService<IEventService>().Notify(new EventBailiffWarning(base.Empire));
		}
		yield break;
	}

	/// <summary>
	/// While the money stock and net income fall short at the turn's end, the seizures sell the empire's assets, in their
	/// priority order; the empire gets the report of what they sold.
	/// </summary>
	private IEnumerator GameServerState_Bailiff_Seizure(string context, string name)
	{
		if (!this.IsMoneyShort())
		{
			yield break;
		}
		global::Empire empire = (global::Empire)base.Empire;
		List<AuctionInstruction> instructions = new List<AuctionInstruction>();
		foreach (Seizure seizure in Databases.GetDatabase<Seizure>(false).OrderBy(seizure => seizure.Priority))
		{
			yield return seizure.Execute(empire, instructions);
		}
		if (instructions.Count > 0)
		{
			empire.PlayerControllers.Server.PostOrder(new OrderBailiffReport(empire.Index, instructions));
		}
	}

	private bool IsMoneyShort()
	{
		float stock;
		float net;
		this.TryGetResourceStockValue(base.Empire, Resources.EmpireMoney, out stock, true);
		this.TryGetNetResourceValue(base.Empire, Resources.EmpireMoney, out net, true);
		return stock + net < 0f;
	}

	/// <summary>
	/// Each turn, every stock of the empire and of its cities (its children) changes by its net value (the output less the upkeep,
	/// as the simulation computes it); a stock does not fall below its minimum.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_CollectResources(string context, string name)
	{
		SimulationObject empireObject = base.Empire.SimulationObject;
		empireObject.Refresh(true);
		this.CollectResources(empireObject);
		for (int index = 0; index < empireObject.Children.Count; index++)
		{
			// An assimilated minor empire, a child too, collects its own stocks.
			if (!empireObject.Children[index].Tags.Contains(global::Empire.ClassEmpireDescriptorName))
			{
				this.CollectResources(empireObject.Children[index]);
			}
		}
		empireObject.Refresh(true);
		yield break;
	}

	private void CollectResources(SimulationObject location)
	{
		foreach (ResourceDefinition resourceDefinition in this.ResourceDefinitions.GetValues())
		{
			ResourceLocationDefinition resourceLocation = this.FindResourceLocation(location, resourceDefinition);
			if (resourceLocation == null)
			{
				continue;
			}
			float net = location.GetPropertyValue(resourceLocation.NetResourcePropertyName);
			if (net == 0f)
			{
				continue;
			}
			float stock = location.GetPropertyValue(resourceLocation.ResourceStockPropertyName);
			float minimum = location.ContainsProperty(resourceLocation.MinimumResourceStockPropertyName) ? location.GetPropertyValue(resourceLocation.MinimumResourceStockPropertyName) : 0f;
			if (stock + net < minimum)
			{
				net = minimum - stock;
			}
			if (!this.IsTransferOfResourcePossible(location, resourceDefinition.Name, ref net))
			{
				continue;
			}
			location.SetPropertyBaseValue(resourceLocation.ResourceStockPropertyName, location.GetPropertyBaseValue(resourceLocation.ResourceStockPropertyName) + net);
			this.OnResourcePropertyChange(resourceDefinition.Name, resourceLocation.ResourceStockPropertyName, location);
		}
	}

	private void OnResourcePropertyChange(StaticString resourceName, StaticString propertyName, SimulationObject location)
	{
		ResourceDefinition resourceDefinition;
		if (this.ResourcePropertyChange != null && this.ResourceDefinitions.TryGetValue(resourceName, out resourceDefinition))
		{
			this.ResourcePropertyChange(this, new ResourcePropertyChangeEventArgs(resourceDefinition, propertyName, location));
		}
	}

	/// <summary>
	/// The location of a resource on a simulation object: the first ResourceLocation of its definition whose path
	/// holds on the object. A resource without locations is held on any object under its own name.
	/// </summary>
	private bool TryGetResourceLocation(SimulationObject location, StaticString resourceName, out ResourceLocationDefinition resourceLocation, bool silent)
	{
		resourceLocation = null;
		if (location == null)
		{
			throw new ArgumentNullException("location");
		}
		ResourceDefinition resourceDefinition;
		if (StaticString.IsNullOrEmpty(resourceName) || !this.ResourceDefinitions.TryGetValue(resourceName, out resourceDefinition))
		{
			if (!silent)
			{
				Cyrotor.Diagnostics.Diagnostics.Log("Unknown resource '{0}'.", resourceName);
			}
			return false;
		}
		if (resourceDefinition.ResourceLocationDefinitions == null || resourceDefinition.ResourceLocationDefinitions.Length == 0)
		{
			return true;
		}
		resourceLocation = this.FindResourceLocation(location, resourceDefinition);
		if (resourceLocation == null && !silent)
		{
			Cyrotor.Diagnostics.Diagnostics.Log("The resource '{0}' has no stock on '{1}'.", resourceName, location.Name);
		}
		return resourceLocation != null;
	}

	private ResourceLocationDefinition FindResourceLocation(SimulationObject location, ResourceDefinition resourceDefinition)
	{
		if (resourceDefinition.ResourceLocationDefinitions == null)
		{
			return null;
		}
		for (int index = 0; index < resourceDefinition.ResourceLocationDefinitions.Length; index++)
		{
			ResourceLocationDefinition resourceLocation = resourceDefinition.ResourceLocationDefinitions[index];
			if (resourceLocation.LocationPath == null || resourceLocation.LocationPath.IsSimulationObjectValid(location))
			{
				return resourceLocation;
			}
		}
		return null;
	}

	private StaticString GetStockPropertyName(StaticString resourceName, ResourceLocationDefinition resourceLocation)
	{
		return resourceLocation != null ? resourceLocation.ResourceStockPropertyName : new StaticString(resourceName + "Stock");
	}

	private StaticString GetNetPropertyName(StaticString resourceName, ResourceLocationDefinition resourceLocation)
	{
		return resourceLocation != null ? resourceLocation.NetResourcePropertyName : new StaticString("Net" + resourceName);
	}

	private bool TransferResourcesPreprocessor(OrderTransferResources order)
	{
		float amount = order.Amount;
		return this.IsTransferOfResourcePossible(base.Empire.SimulationObject, order.ResourceName, ref amount);
	}

	private IEnumerator TransferResourcesProcessor(OrderTransferResources order)
	{
		this.TryTransferResources(base.Empire.SimulationObject, order.ResourceName, order.Amount);
		yield break;
	}

	/// <summary>
	/// The names of the resources that the code names.
	/// </summary>
	public static class Resources
	{
		public static readonly StaticString CityGrowth = new StaticString("CityGrowth");

		public static readonly StaticString EmpireMoney = new StaticString("EmpireMoney");

		public static readonly StaticString EmpirePoint = new StaticString("EmpirePoint");

		public static readonly StaticString EmpireResearch = new StaticString("EmpireResearch");

		public static readonly StaticString Production = new StaticString("Production");
	}
}
