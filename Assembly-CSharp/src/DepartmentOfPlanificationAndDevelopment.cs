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
/// It also buys the market's tradables and sells its resources there, and holds the empire plan: one level of each
/// plan class in force (level 0 at first), chosen again every EmpirePlanPeriod turns (the choice turn is the last of
/// each period); a choice is paid when it is ordered and comes into force at the choice turn's end.
/// </summary>
[OrderProcessor(typeof(OrderBuyoutAndActivateBooster), "BuyoutAndActivateBooster")]
[OrderProcessor(typeof(OrderBuyoutTradable), "BuyoutTradable")]
[OrderProcessor(typeof(OrderChangeEmpirePlan), "ChangeEmpirePlan")]
[OrderProcessor(typeof(OrderBuyoutTradableUnit), "BuyoutTradableUnit")]
[OrderProcessor(typeof(OrderSelloutTradableResource), "SelloutTradableResource")]
[OrderProcessor(typeof(OrderSelloutTradableHero), "SelloutTradableHero")]
[OrderProcessor(typeof(OrderSelloutTradableUnits), "SelloutTradableUnits")]
[OrderProcessor(typeof(OrderSelloutTradableBooster), "SelloutTradableBooster")]
public class DepartmentOfPlanificationAndDevelopment : Agency, IXmlSerializable, IEmpirePlanProvider
{
	public static readonly StaticString EmpirePlanPeriodPath = "Gameplay/Agencies/DepartmentOfPlanificationAndDevelopment/EmpirePlanPeriod";

	private readonly Dictionary<StaticString, EmpirePlanDefinition> currentEmpirePlanDefinitionByClass = new Dictionary<StaticString, EmpirePlanDefinition>();

	private readonly ConstructionQueue empirePlanQueue = new ConstructionQueue();

	private readonly List<Booster> boosters = new List<Booster>();

	/// <summary>
	/// The GUIDs of the read boosters' targets (zero: the empire), by index, until OnLoadGame puts them under these.
	/// </summary>
	private readonly List<GameEntityGUID> boosterTargetGUIDs = new List<GameEntityGUID>();

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	private IEventService eventService;

	public event EventHandler<BoosterCollectionChangeEventArgs> BoosterCollectionChange;

	/// <summary>
	/// Raised when an empire plan comes into force (its effects apply to the empire).
	/// </summary>
	public event EventHandler<ConstructibleElementEventArgs> EmpirePlanUnlocked;

	/// <summary>
	/// Raised when a plan choice is queued (Started) or comes into force (Completed).
	/// </summary>
	public event EventHandler<ConstructionChangeEventArgs> EmpirePlanQueueChanged;

	public DepartmentOfPlanificationAndDevelopment(global::Empire empire)
		: base(empire)
	{
		this.EmpirePlanSimulationWrapper = new SimulationObjectWrapper("EmpirePlan");
		this.EmpirePlanPeriod = 1;
		this.IsEmpirePlanChoiced = true;
	}

	/// <summary>
	/// The number of turns a plan lasts (the registry's EmpirePlanPeriod).
	/// </summary>
	public int EmpirePlanPeriod { get; private set; }

	/// <summary>
	/// The plans' object, a child of the empire's: it holds the descriptors of the plans in force.
	/// </summary>
	public SimulationObjectWrapper EmpirePlanSimulationWrapper { get; private set; }

	/// <summary>
	/// False from the start of a choice turn that needs a choice until a plan is ordered.
	/// </summary>
	public bool IsEmpirePlanChoiced { get; private set; }

	/// <summary>
	/// The last turn of each period (turns 9, 19... with a period of 10).
	/// </summary>
	public bool IsEmpirePlanChoiceTurn
	{
		get
		{
			return (this.CurrentTurn + 1) % this.EmpirePlanPeriod == 0;
		}
	}

	/// <summary>
	/// The turns left until the next choice turn (0 on a choice turn).
	/// </summary>
	public int EmpirePlanChoiceRemainingTurn
	{
		get
		{
			return this.EmpirePlanPeriod - 1 - (this.CurrentTurn % this.EmpirePlanPeriod);
		}
	}

	private int CurrentTurn
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			global::Game game = (gameService == null) ? null : gameService.Game as global::Game;
			return (game == null) ? 0 : Math.Max(0, game.Turn);
		}
	}

	/// <summary>
	/// The empire plan definitions of the game (the DepartmentOfPlanificationAndDevelopment+ConstructibleElement
	/// database).
	/// </summary>
	public static EmpirePlanDefinition[] GetEmpirePlanDefinitions()
	{
		IDatabase<DepartmentOfPlanificationAndDevelopment.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfPlanificationAndDevelopment.ConstructibleElement>(false);
		return (database == null) ? new EmpirePlanDefinition[0] : database.GetValues().OfType<EmpirePlanDefinition>().ToArray();
	}

	/// <summary>
	/// The plan classes, in the order of their first definition.
	/// </summary>
	public StaticString[] GetEmpirePlanClasses()
	{
		List<StaticString> empirePlanClasses = new List<StaticString>();
		foreach (EmpirePlanDefinition definition in DepartmentOfPlanificationAndDevelopment.GetEmpirePlanDefinitions())
		{
			if (!empirePlanClasses.Contains(definition.EmpirePlanClass))
			{
				empirePlanClasses.Add(definition.EmpirePlanClass);
			}
		}
		return empirePlanClasses.ToArray();
	}

	/// <summary>
	/// The definitions of one class, by level.
	/// </summary>
	public EmpirePlanDefinition[] GetEmpirePlanDefinitionByClass(StaticString empirePlanClass)
	{
		return DepartmentOfPlanificationAndDevelopment.GetEmpirePlanDefinitions().Where(definition => definition.EmpirePlanClass == empirePlanClass).OrderBy(definition => definition.EmpirePlanLevel).ToArray();
	}

	public EmpirePlanDefinition GetEmpirePlanDefinition(StaticString empirePlanClass, int empirePlanLevel)
	{
		return this.GetEmpirePlanDefinitionByClass(empirePlanClass).FirstOrDefault(definition => definition.EmpirePlanLevel == empirePlanLevel);
	}

	/// <summary>
	/// The highest level of a class (-1 for a class without definitions).
	/// </summary>
	public int ComputePlanDepth(StaticString empirePlanClass)
	{
		EmpirePlanDefinition[] definitions = this.GetEmpirePlanDefinitionByClass(empirePlanClass);
		return (definitions.Length == 0) ? -1 : definitions.Max(definition => definition.EmpirePlanLevel);
	}

	/// <summary>
	/// The definitions of a class whose prerequisites (the era they need) the empire meets.
	/// </summary>
	public EmpirePlanDefinition[] GetUnlockedEmpirePlanForEra(StaticString empirePlanClass)
	{
		return this.GetEmpirePlanDefinitionByClass(empirePlanClass).Where(definition => DepartmentOfTheTreasury.CheckConstructiblePrerequisites(base.Empire.SimulationObject, definition, new string[] { ConstructionFlags.Prerequisite })).ToArray();
	}

	/// <summary>
	/// The highest level of a class that the empire may choose (0 when none is unlocked).
	/// </summary>
	public int GetEmpirePlanAvailableLevel(StaticString empirePlanClass)
	{
		EmpirePlanDefinition[] definitions = this.GetUnlockedEmpirePlanForEra(empirePlanClass);
		return (definitions.Length == 0) ? 0 : definitions.Max(definition => definition.EmpirePlanLevel);
	}

	/// <summary>
	/// The plan of a class in force (its level 0 until another comes into force).
	/// </summary>
	public EmpirePlanDefinition GetCurrentEmpirePlanDefinition(StaticString empirePlanClass)
	{
		EmpirePlanDefinition definition;
		if (this.currentEmpirePlanDefinitionByClass.TryGetValue(empirePlanClass, out definition))
		{
			return definition;
		}
		return this.GetEmpirePlanDefinition(empirePlanClass, 0);
	}

	/// <summary>
	/// Orders the change of the plan's class to the plan's level, through the empire's client controller.
	/// </summary>
	public void SubmitPlan(EmpirePlanDefinition empirePlanDefinition)
	{
		if (empirePlanDefinition == null)
		{
			throw new ArgumentNullException("empirePlanDefinition");
		}
		global::Empire empire = (global::Empire)base.Empire;
		empire.PlayerControllers.Client.PostOrder(new OrderChangeEmpirePlan(empire.Index, empirePlanDefinition.EmpirePlanClass, empirePlanDefinition.EmpirePlanLevel));
	}

	public Booster[] GetActiveBoosters()
	{
		return this.boosters.ToArray();
	}

	public Booster GetActiveBooster(StaticString boosterDefinitionName)
	{
		return this.boosters.FirstOrDefault(booster => booster.BoosterDefinition.Name == boosterDefinitionName);
	}

	/// <summary>
	/// Reads the plans in force (applying them again), whether the choice is made, the queued choices, and the active
	/// boosters with the descriptors and turns left they were saved with (OnLoadGame puts them under their targets).
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.IsEmpirePlanChoiced = reader.GetAttribute<bool>("IsEmpirePlanChoiced");
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("EmpirePlans");
		this.currentEmpirePlanDefinitionByClass.Clear();
		IDatabase<DepartmentOfPlanificationAndDevelopment.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfPlanificationAndDevelopment.ConstructibleElement>(false);
		for (int index = 0; index < count; index++)
		{
			StaticString empirePlanName = reader.ReadElementString("EmpirePlan");
			DepartmentOfPlanificationAndDevelopment.ConstructibleElement element;
			if (database != null && database.TryGetValue(empirePlanName, out element) && element is EmpirePlanDefinition)
			{
				this.currentEmpirePlanDefinitionByClass[((EmpirePlanDefinition)element).EmpirePlanClass] = (EmpirePlanDefinition)element;
			}
		}
		reader.ReadEndElement("EmpirePlans");
		this.empirePlanQueue.Dispose();
		this.empirePlanQueue.ReadXml(reader);
		reader.ReadEndElement("EmpirePlanQueue");
		for (int index = 0; index < this.empirePlanQueue.Length; index++)
		{
			Construction construction = this.empirePlanQueue.PeekAt(index);
			DepartmentOfPlanificationAndDevelopment.ConstructibleElement element;
			if (construction.ConstructibleElement == null && database != null && database.TryGetValue(construction.ConstructibleElementName, out element))
			{
				construction.ConstructibleElement = element;
			}
		}
		this.RefreshEmpirePlanDescriptors();
		count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("Boosters");
		for (int index = 0; index < count; index++)
		{
			BoosterDefinition boosterDefinition = Databases.GetDatabase<BoosterDefinition>(false).GetValue(reader.GetAttribute("BoosterDefinitionName"));
			Booster booster = new Booster(boosterDefinition, reader.GetAttribute<ulong>("GUID"), null, base.Empire as global::Empire);
			this.boosterTargetGUIDs.Add(reader.GetAttribute<ulong>("TargetGUID"));
			reader.ReadElementSerializable(ref booster);
			this.boosters.Add(booster);
		}

		reader.ReadEndElement("Boosters");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("EmpirePlans");
		writer.WriteAttributeString<bool>("IsEmpirePlanChoiced", this.IsEmpirePlanChoiced);
		writer.WriteAttributeString<int>("Count", this.currentEmpirePlanDefinitionByClass.Count);
		foreach (EmpirePlanDefinition definition in this.currentEmpirePlanDefinitionByClass.Values)
		{
			writer.WriteElementString<StaticString>("EmpirePlan", definition.Name);
		}
		writer.WriteEndElement();
		writer.WriteStartElement("EmpirePlanQueue");
		this.empirePlanQueue.WriteXml(writer);
		writer.WriteEndElement();
		writer.WriteStartElement("Boosters");
		writer.WriteAttributeString<int>("Count", this.boosters.Count);
		foreach (Booster booster in this.boosters)
		{
			writer.WriteStartElement("Booster");
			writer.WriteAttributeString<StaticString>("BoosterDefinitionName", booster.BoosterDefinition.Name);
			writer.WriteAttributeString<ulong>("GUID", booster.GUID);
			writer.WriteAttributeString<ulong>("TargetGUID", (booster.Target is City) ? ((City)booster.Target).GUID : GameEntityGUID.Zero);
			booster.WriteXml(writer);
			writer.WriteEndElement();
		}

		writer.WriteEndElement();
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
		this.EmpirePlanPeriod = Math.Max(1, Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<int>(DepartmentOfPlanificationAndDevelopment.EmpirePlanPeriodPath));
		((global::Empire)base.Empire).AddChild(this.EmpirePlanSimulationWrapper);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "EmpirePlanChoice", new Agency.Action(this.GameClientState_Turn_Begin_EmpirePlanChoice), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_End", "ApplyEmpirePlans", new Agency.Action(this.GameClientState_Turn_End_ApplyEmpirePlans), new string[]
		{
			"CollectResources"
		});
	}

	/// <summary>
	/// Puts each read booster under its target (the empire, or its city that DepartmentOfTheInterior has read) and
	/// registers it, as ActivateBooster does, without giving its transfers again or raising its events.
	/// </summary>
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		for (int index = 0; index < this.boosterTargetGUIDs.Count; index++)
		{
			GameEntityGUID targetGUID = this.boosterTargetGUIDs[index];
			Booster booster = this.boosters[index];
			booster.Target = (targetGUID == GameEntityGUID.Zero) ? base.Empire : base.Empire.GetAgency<DepartmentOfTheInterior>().Cities.First(city => city.GUID == targetGUID);
			booster.Target.AddChild(booster.SimulationObject);
			this.gameEntityRepositoryService.Register(booster);
		}

		this.boosterTargetGUIDs.Clear();
	}

	protected override void OnRelease()
	{
		foreach (Booster booster in this.boosters)
		{
			booster.Dispose();
		}

		this.boosters.Clear();
		this.empirePlanQueue.Dispose();
		this.EmpirePlanSimulationWrapper.Dispose();
		base.OnRelease();
	}

	/// <summary>
	/// On a choice turn, a major empire with cities must choose its plan: EventEmpirePlanNeeded is raised.
	/// </summary>
	private IEnumerator GameClientState_Turn_Begin_EmpirePlanChoice(string context, string name)
	{
		DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		if (this.IsEmpirePlanChoiceTurn && base.Empire is MajorEmpire && departmentOfTheInterior != null && departmentOfTheInterior.Cities.Count > 0)
		{
			this.IsEmpirePlanChoiced = false;
			if (this.eventService != null)
			{
				this.eventService.Notify(new EventEmpirePlanNeeded(base.Empire));
			}
		}
		yield break;
	}

	/// <summary>
	/// The plans chosen this turn come into force.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ApplyEmpirePlans(string context, string name)
	{
		while (this.empirePlanQueue.Length > 0)
		{
			Construction construction = this.empirePlanQueue.Dequeue();
			EmpirePlanDefinition definition = (EmpirePlanDefinition)construction.ConstructibleElement;
			this.currentEmpirePlanDefinitionByClass[definition.EmpirePlanClass] = definition;
			this.RefreshEmpirePlanDescriptors();
			if (this.EmpirePlanUnlocked != null)
			{
				this.EmpirePlanUnlocked(this, new ConstructibleElementEventArgs(definition));
			}
			if (this.EmpirePlanQueueChanged != null)
			{
				this.EmpirePlanQueueChanged(this, new ConstructionChangeEventArgs(ConstructionChangeEventAction.Completed, base.Empire, construction));
			}
			construction.Dispose();
		}
		yield break;
	}

	/// <summary>
	/// The plans' object holds the descriptors of each plan in force and of the levels it unlocks.
	/// </summary>
	private void RefreshEmpirePlanDescriptors()
	{
		foreach (SimulationDescriptor descriptor in this.EmpirePlanSimulationWrapper.SimulationObject.DescriptorHolders.Select(holder => holder.Descriptor).ToArray())
		{
			this.EmpirePlanSimulationWrapper.RemoveDescriptor(descriptor, true);
		}
		foreach (EmpirePlanDefinition definition in this.currentEmpirePlanDefinitionByClass.Values)
		{
			this.AddEmpirePlanDescriptors(definition);
		}
		this.EmpirePlanSimulationWrapper.Refresh(false);
		base.Empire.Refresh(false);
	}

	private void AddEmpirePlanDescriptors(EmpirePlanDefinition definition)
	{
		for (int index = 0; definition.Descriptors != null && index < definition.Descriptors.Length; index++)
		{
			if (!this.EmpirePlanSimulationWrapper.SimulationObject.DescriptorHolders.Any(holder => holder.Descriptor.Name == definition.Descriptors[index].Name))
			{
				this.EmpirePlanSimulationWrapper.AddDescriptor(definition.Descriptors[index], true);
			}
		}
		foreach (EmpirePlanDefinition unlock in definition.EmpirePlanDefinitionUnlocks)
		{
			this.AddEmpirePlanDescriptors(unlock);
		}
	}

	private Construction GetQueuedEmpirePlan(StaticString empirePlanClass)
	{
		for (int index = 0; index < this.empirePlanQueue.Length; index++)
		{
			if (((EmpirePlanDefinition)this.empirePlanQueue.PeekAt(index).ConstructibleElement).EmpirePlanClass == empirePlanClass)
			{
				return this.empirePlanQueue.PeekAt(index);
			}
		}
		return null;
	}

	/// <summary>
	/// Server side: on a choice turn, a level of the class that the empire has unlocked, whose costs the empire can pay
	/// (with what the class's choice already queued this turn gives back); the order takes the plan's name, the
	/// construction's GUID and the amounts to pay.
	/// </summary>
	private bool ChangeEmpirePlanPreprocessor(OrderChangeEmpirePlan order)
	{
		EmpirePlanDefinition definition = this.GetEmpirePlanDefinition(order.EmpirePlanClass, order.EmpirePlanLevel);
		if (!this.IsEmpirePlanChoiceTurn || definition == null || order.EmpirePlanLevel > this.GetEmpirePlanAvailableLevel(order.EmpirePlanClass))
		{
			return false;
		}
		Construction queued = this.GetQueuedEmpirePlan(order.EmpirePlanClass);
		IConstructionCost[] costs = definition.Costs ?? new IConstructionCost[0];
		ConstructionResourceStock[] stocks = new ConstructionResourceStock[costs.Length];
		for (int index = 0; index < costs.Length; index++)
		{
			stocks[index] = new ConstructionResourceStock(costs[index].ResourceName);
			stocks[index].Stock = DepartmentOfTheTreasury.GetProductionCostWithBonus(base.Empire.SimulationObject, definition, costs[index]);
			float refund = (queued == null) ? 0f : queued.CurrentConstructionStock.Where(stock => stock.PropertyName == costs[index].ResourceName).Sum(stock => stock.Stock);
			float amount = refund - stocks[index].Stock;
			if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(base.Empire.SimulationObject, costs[index].ResourceName, ref amount))
			{
				return false;
			}
		}
		order.ConstructibleElementName = definition.Name;
		order.ConstructionGameEntityGUID = this.gameEntityRepositoryService.GenerateGUID();
		order.ResourceStocks = stocks;
		return true;
	}

	/// <summary>
	/// The class's choice queued earlier this turn is given back, the new one is paid and queued.
	/// </summary>
	private IEnumerator ChangeEmpirePlanProcessor(OrderChangeEmpirePlan order)
	{
		EmpirePlanDefinition definition = this.GetEmpirePlanDefinition(order.EmpirePlanClass, order.EmpirePlanLevel);
		if (definition == null)
		{
			yield break;
		}
		Construction queued = this.GetQueuedEmpirePlan(order.EmpirePlanClass);
		if (queued != null)
		{
			foreach (ConstructionResourceStock stock in queued.CurrentConstructionStock)
			{
				this.departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, stock.PropertyName, stock.Stock);
			}
			this.empirePlanQueue.Remove(queued);
			queued.Dispose();
		}
		Construction construction = new Construction(definition, order.ConstructionGameEntityGUID, StaticString.Empty);
		for (int index = 0; index < order.ResourceStocks.Length; index++)
		{
			this.departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, order.ResourceStocks[index].PropertyName, -order.ResourceStocks[index].Stock);
			construction.CurrentConstructionStock[index].Stock = order.ResourceStocks[index].Stock;
		}
		this.empirePlanQueue.Enqueue(construction);
		this.IsEmpirePlanChoiced = true;
		if (this.EmpirePlanQueueChanged != null)
		{
			this.EmpirePlanQueueChanged(this, new ConstructionChangeEventArgs(ConstructionChangeEventAction.Started, base.Empire, construction));
		}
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

	/// <summary>
	/// One of the empire's heroes is sold: the server sets the price and the hero category's new tendency.
	/// </summary>
	private bool SelloutTradableHeroPreprocessor(OrderSelloutTradableHero order)
	{
		Unit hero = base.Empire.GetAgency<DepartmentOfEducation>().Heroes.FirstOrDefault(unit => unit.GUID == order.GameEntityGUID);
		if (hero == null)
		{
			return false;
		}
		order.Price = TradableUnit.GetPriceWithSalesTaxes(hero, TradableTransactionType.Sellout, base.Empire as global::Empire, 1f);
		order.UpdatedTradableCategoryTendency = this.TradeManagementService.UpdateTendency(Databases.GetDatabase<TradableCategoryDefinition>(false).GetValue(TradableHero.ReadOnlyCategory), -1f);
		return true;
	}

	/// <summary>
	/// The hero leaves the empire for the market.
	/// </summary>
	private IEnumerator SelloutTradableHeroProcessor(OrderSelloutTradableHero order)
	{
		DepartmentOfEducation education = base.Empire.GetAgency<DepartmentOfEducation>();
		Unit hero = education.Heroes.FirstOrDefault(unit => unit.GUID == order.GameEntityGUID);
		if (hero != null)
		{
			education.InternalRemoveHero(hero);
			Tradable tradable = this.TradeManagementService.CreateNewTradableHero(hero);
			this.departmentOfTheTreasury.TryTransferResources(base.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, order.Price);
			this.TradeManagementService.SetTendency(tradable.TradableCategoryDefinition.Name, order.UpdatedTradableCategoryTendency);
			this.TradeManagementService.NotifyTradableTransactionComplete(TradableTransactionType.Sellout, base.Empire as global::Empire, tradable, 1f, order.Price);
		}
		yield break;
	}

	/// <summary>
	/// Units of the empire's garrisons are sold: the server sets the price and the unit category's new tendency.
	/// </summary>
	private bool SelloutTradableUnitsPreprocessor(OrderSelloutTradableUnits order)
	{
		Unit[] units = this.FindUnitsOnSale(order.GameEntityGUIDs);
		if (units.Length == 0 || units.Length != order.GameEntityGUIDs.Length)
		{
			return false;
		}
		order.Price = units.Sum(unit => TradableUnit.GetPriceWithSalesTaxes(unit, TradableTransactionType.Sellout, base.Empire as global::Empire, 1f));
		order.UpdatedTradableCategoryTendency = this.TradeManagementService.UpdateTendency(Databases.GetDatabase<TradableCategoryDefinition>(false).GetValue(TradableUnit.ReadOnlyCategory), -order.Quantity);
		return true;
	}

	/// <summary>
	/// The units leave their garrisons (an army left empty goes) for the market.
	/// </summary>
	private IEnumerator SelloutTradableUnitsProcessor(OrderSelloutTradableUnits order)
	{
		foreach (Unit unit in this.FindUnitsOnSale(order.GameEntityGUIDs))
		{
			Garrison garrison = unit.Garrison;
			garrison.RemoveUnit(unit);
			this.gameEntityRepositoryService.Unregister(unit.GUID);
			Tradable tradable = this.TradeManagementService.CreateNewTradableUnit(unit);
			base.Empire.GetAgency<DepartmentOfDefense>().CleanGarrisonAfterEncounter(garrison);
			this.TradeManagementService.SetTendency(tradable.TradableCategoryDefinition.Name, order.UpdatedTradableCategoryTendency);
			this.TradeManagementService.NotifyTradableTransactionComplete(TradableTransactionType.Sellout, base.Empire as global::Empire, tradable, 1f, order.Price / order.Quantity);
		}
		this.departmentOfTheTreasury.TryTransferResources(base.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, order.Price);
		yield break;
	}

	/// <summary>
	/// Boosters of the empire's vault are sold: the server sets the price and the booster category's new tendency.
	/// </summary>
	private bool SelloutTradableBoosterPreprocessor(OrderSelloutTradableBooster order)
	{
		TradableCategoryDefinition tradableCategoryDefinition;
		VaultItem[] boosters = this.FindBoostersOnSale(order);
		if (boosters.Length == 0 || boosters.Length != order.Quantity || !Databases.GetDatabase<TradableCategoryDefinition>(false).TryGetValue("TradableBooster" + order.BoosterDefinitionName, out tradableCategoryDefinition))
		{
			return false;
		}
		order.Price = TradableBooster.GetPriceWithSalesTaxes(order.BoosterDefinitionName, TradableTransactionType.Sellout, base.Empire as global::Empire, order.Quantity);
		order.UpdatedTradableCategoryTendency = this.TradeManagementService.UpdateTendency(tradableCategoryDefinition, -order.Quantity);
		return true;
	}

	/// <summary>
	/// The boosters leave the vault for the market, where they keep their GUIDs.
	/// </summary>
	private IEnumerator SelloutTradableBoosterProcessor(OrderSelloutTradableBooster order)
	{
		VaultItem[] boosters = this.FindBoostersOnSale(order);
		if (boosters.Length > 0)
		{
			DepartmentOfEducation education = base.Empire.GetAgency<DepartmentOfEducation>();
			Array.ForEach(boosters, booster => education.RemoveVaultItem(booster));
			Tradable tradable = this.TradeManagementService.CreateNewTradableBooster(order.BoosterDefinitionName, (float)boosters.Length, boosters.Select(booster => booster.GUID).ToArray());
			this.departmentOfTheTreasury.TryTransferResources(base.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, order.Price);
			this.TradeManagementService.SetTendency(tradable.TradableCategoryDefinition.Name, order.UpdatedTradableCategoryTendency);
			this.TradeManagementService.NotifyTradableTransactionComplete(TradableTransactionType.Sellout, base.Empire as global::Empire, tradable, order.Quantity, order.Price);
		}
		yield break;
	}

	/// <summary>
	/// The first vault boosters of the order's definition, as many as its quantity: the sale panel names the first ones
	/// of the vault.
	/// </summary>
	private VaultItem[] FindBoostersOnSale(OrderSelloutTradableBooster order)
	{
		return base.Empire.GetAgency<DepartmentOfEducation>().GetVaultItems<BoosterDefinition>().Where(item => item.Constructible.Name == order.BoosterDefinitionName).Take((int)order.Quantity).ToArray();
	}

	private Unit[] FindUnitsOnSale(GameEntityGUID[] gameEntityGUIDs)
	{
		IGameEntity gameEntity = null;
		return (gameEntityGUIDs ?? new GameEntityGUID[0]).Where(guid => this.gameEntityRepositoryService.TryGetValue(guid, out gameEntity)).Select(guid => gameEntity as Unit).Where(unit => unit != null && unit.Garrison != null && unit.Garrison.Empire == base.Empire).ToArray();
	}

	#endregion

	/// <summary>
	/// A constructible of the planification (boosters, empire plans).
	/// </summary>
	[System.Xml.Serialization.XmlType("DepartmentOfPlanificationAndDevelopment.ConstructibleElement")]
	public abstract class ConstructibleElement : global::ConstructibleElement
	{
	}
}
