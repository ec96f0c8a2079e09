/*
 * Keeps one construction queue per context, keyed by the context's GUID, alongside a map from that
 * GUID to the context's wrapper; an order or a turn acts on a queue only when both maps hold its
 * GUID. Players change queues through four orders, each with a preprocessor that validates the
 * order and fills in its computed fields (instant stocks, construction GUID, buyout cost) and a
 * processor that applies it. At each turn's end the registered pass completes bought-out
 * constructions, then feeds queue heads from their contexts' stocks. Every completion goes to the
 * handlers registered for the constructible's type and to the event service. Only the queues are
 * saved; the contexts and the entity registrations are rebuilt from the interior's cities when a
 * game loads.
 */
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
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The empire's industry: one construction queue per city. Each turn the head of each queue draws the city's stocks of
/// its cost resources; once paid it is completed and the handlers registered for its kind of constructible are told
/// (the interior applies an improvement or extends the city, a unit joins the city's garrison).
/// </summary>
[OrderProcessor(typeof(OrderQueueConstruction), "QueueConstruction")]
[OrderProcessor(typeof(OrderMoveConstruction), "MoveConstruction")]
[OrderProcessor(typeof(OrderCancelConstruction), "CancelConstruction")]
[OrderProcessor(typeof(OrderBuyoutConstruction), "BuyoutConstruction")]
public class DepartmentOfIndustry : Agency, IConstructibleElementDatabase, IXmlSerializable
{
	/// <summary>
	/// Saved and loaded by WriteXml and ReadXml; after a load, an entry whose GUID matches no city
	/// keeps its queue but has no context, so the turn pass and every order skip it.
	/// </summary>
	private readonly Dictionary<GameEntityGUID, ConstructionQueue> constructionQueues = new Dictionary<GameEntityGUID, ConstructionQueue>();

	/// <summary>
	/// Not saved: OnLoadGame refills it from the interior's cities only, so a context added through
	/// AddQueueTo that is not a city has no entry after a load.
	/// </summary>
	private readonly Dictionary<GameEntityGUID, SimulationObjectWrapper> contexts = new Dictionary<GameEntityGUID, SimulationObjectWrapper>();

	/// <summary>
	/// A handler fires for constructibles of its type or any subtype (IsAssignableFrom in
	/// OnConstructionChange); adding the same pair twice makes it fire twice.
	/// </summary>
	private readonly List<KeyValuePair<Type, EventHandler<ConstructionChangeEventArgs>>> constructionChangeEventHandlers = new List<KeyValuePair<Type, EventHandler<ConstructionChangeEventArgs>>>();

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	public DepartmentOfIndustry(global::Empire empire)
		: base(empire)
	{
	}

	/// <summary>
	/// The constructibles of the industry (city and district improvements, point of interest improvements, units).
	/// </summary>
	public IConstructibleElementDatabase ConstructibleElementDatabase
	{
		get
		{
			// The department is itself the database: TryGetValue and
			// GetAvailableConstructibleElements implement the interface.
			return this;
		}
	}

	public void AddConstructionChangeEventHandler<T>(EventHandler<ConstructionChangeEventArgs> eventHandler) where T : global::ConstructibleElement
	{
		this.constructionChangeEventHandlers.Add(new KeyValuePair<Type, EventHandler<ConstructionChangeEventArgs>>(typeof(T), eventHandler));
	}

	public void RemoveConstructionChangeEventHandler<T>(EventHandler<ConstructionChangeEventArgs> eventHandler) where T : global::ConstructibleElement
	{
		// Removes every pair whose type and delegate both match, including duplicates.
		this.constructionChangeEventHandlers.RemoveAll(match => match.Key == typeof(T) && match.Value == eventHandler);
	}

	public void AddQueueTo<T>(T context) where T : SimulationObjectWrapper, IGameEntity
	{
		// A repeated call keeps the existing queue and its constructions and only replaces the
		// context wrapper.
		if (!this.constructionQueues.ContainsKey(context.GUID))
		{
			this.constructionQueues.Add(context.GUID, new ConstructionQueue());
		}

		this.contexts[context.GUID] = context;
	}

	public void RemoveQueueFrom<T>(T context) where T : SimulationObjectWrapper, IGameEntity
	{
		ConstructionQueue constructionQueue;
		if (this.constructionQueues.TryGetValue(context.GUID, out constructionQueue))
		{
			for (int index = 0; index < constructionQueue.Length; index++)
			{
				// Queued constructions are registered entities (QueueConstructionProcessor,
				// OnLoadGame), so their GUIDs are unregistered before the queue is disposed.
				this.gameEntityRepositoryService.Unregister(constructionQueue.PeekAt(index).GUID);
			}

			constructionQueue.Dispose();
			this.constructionQueues.Remove(context.GUID);
		}

		this.contexts.Remove(context.GUID);
	}

	public ConstructionQueue GetConstructionQueue(IGameEntity context)
	{
		ConstructionQueue constructionQueue;
		// A null context yields null rather than throwing.
		if (context == null || !this.constructionQueues.TryGetValue(context.GUID, out constructionQueue))
		{
			return null;
		}

		return constructionQueue;
	}

	public DepartmentOfIndustry.ConstructibleElement[] GetAvailableConstructibleElements(params StaticString[] categories)
	{
		return this.GetAvailableConstructibleElementsAsEnumerable(categories).ToArray();
	}

	public void GetAvailableConstructibleElements(StaticString[] categories, out DepartmentOfIndustry.ConstructibleElement[][] collections)
	{
		// Each slot is filtered by its one category: for categories {A, B}, collections[0] holds
		// only A's elements and collections[1] only B's.
		collections = new DepartmentOfIndustry.ConstructibleElement[categories.Length][];
		for (int index = 0; index < categories.Length; index++)
		{
			collections[index] = this.GetAvailableConstructibleElements(categories[index]);
		}
	}

	/// <summary>
	/// The constructibles of the given categories (all when none is given): the database's rows, then the empire's
	/// available unit designs.
	/// </summary>
	public IEnumerable<DepartmentOfIndustry.ConstructibleElement> GetAvailableConstructibleElementsAsEnumerable(params StaticString[] categories)
	{
		// An iterator: the database and the defense agency are read when the result is enumerated,
		// not when the method is called.
		IDatabase<global::ConstructibleElement> database = Databases.GetDatabase<global::ConstructibleElement>(false);
		if (database != null)
		{
			foreach (global::ConstructibleElement element in database)
			{
				DepartmentOfIndustry.ConstructibleElement constructibleElement = element as DepartmentOfIndustry.ConstructibleElement;
				// Rows that are not the nested industry ConstructibleElement type are skipped.
				if (constructibleElement != null && DepartmentOfIndustry.IsOfCategory(constructibleElement, categories))
				{
					yield return constructibleElement;
				}
			}
		}

		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense != null && departmentOfDefense.UnitDesignDatabase != null)
		{
			// Unit designs come after all database rows and pass the same category test.
			foreach (UnitDesign unitDesign in departmentOfDefense.UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable())
			{
				if (DepartmentOfIndustry.IsOfCategory(unitDesign, categories))
				{
					yield return unitDesign;
				}
			}
		}
	}

	/// <summary>
	/// Finds a constructible by name, or a unit design of the empire by name or full name.
	/// </summary>
	public bool TryGetValue(StaticString constructibleElementName, out DepartmentOfIndustry.ConstructibleElement constructibleElement)
	{
		constructibleElement = null;
		IDatabase<global::ConstructibleElement> database = Databases.GetDatabase<global::ConstructibleElement>(false);
		global::ConstructibleElement element;
		// A database row that is not an industry constructible returns false here, without the
		// unit designs being searched.
		if (database != null && database.TryGetValue(constructibleElementName, out element))
		{
			constructibleElement = element as DepartmentOfIndustry.ConstructibleElement;
			return constructibleElement != null;
		}

		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense == null || departmentOfDefense.UnitDesignDatabase == null)
		{
			return false;
		}

		UnitDesign unitDesign;
		if (departmentOfDefense.UnitDesignDatabase.TryGetValue(constructibleElementName, out unitDesign, false))
		{
			constructibleElement = unitDesign;
			return true;
		}

		// Fallback: compares the name against the full name of each registered design.
		unitDesign = departmentOfDefense.UnitDesignDatabase.GetRegisteredUnitDesignsAsEnumerable().FirstOrDefault(match => match.FullName == constructibleElementName);
		constructibleElement = unitDesign;
		return unitDesign != null;
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// Count sits on the wrapper's start element, so it is read before ReadStartElement moves
		// past it.
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("ConstructionQueues");
		// Only the queues are replaced; contexts are untouched, and the constructions read here
		// are registered later by OnLoadGame.
		this.constructionQueues.Clear();
		for (int index = 0; index < count; index++)
		{
			// Each child carries its ContextGUID attribute, read before ReadElementSerializable
			// consumes the element; the layout mirrors WriteXml.
			GameEntityGUID contextGUID = (GameEntityGUID)reader.GetAttribute<ulong>("ContextGUID");
			ConstructionQueue constructionQueue = new ConstructionQueue();
			reader.ReadElementSerializable<ConstructionQueue>(ref constructionQueue);
			this.constructionQueues[contextGUID] = constructionQueue;
		}

		reader.ReadEndElement("ConstructionQueues");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("ConstructionQueues");
		// Written as an attribute so ReadXml knows how many ConstructionQueue children follow.
		writer.WriteAttributeString<int>("Count", this.constructionQueues.Count);
		foreach (KeyValuePair<GameEntityGUID, ConstructionQueue> pair in this.constructionQueues)
		{
			writer.WriteStartElement("ConstructionQueue");
			writer.WriteAttributeString<ulong>("ContextGUID", pair.Key);
			pair.Value.WriteXml(writer);
			writer.WriteEndElement();
		}

		writer.WriteEndElement();
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		IGameService gameService = Services.GetService<IGameService>();
		// Needed by queue removal, loading, ordering and unit completion; those paths assume
		// initialization has run.
		this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		this.departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
		// Runs GameClientState_Turn_End_ComputeCityProduction in the turn-end state, registered
		// with the CollectResources pass name.
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeCityProduction", new Agency.Action(this.GameClientState_Turn_End_ComputeCityProduction), new string[]
		{
			"CollectResources"
		});
		// Completed unit designs become garrison units; OnRelease removes this same handler.
		this.AddConstructionChangeEventHandler<UnitDesign>(this.UnitDesignConstructionChange);
	}

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		DepartmentOfTheInterior departmentOfTheInterior = base.Empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior == null)
		{
			yield break;
		}

		foreach (City city in departmentOfTheInterior.Cities)
		{
			// Contexts are rebuilt from the cities only; any other queue GUID keeps no context.
			this.contexts[city.GUID] = city;
			ConstructionQueue constructionQueue = this.GetConstructionQueue(city);
			// The null test in the condition covers a city that has no saved queue.
			for (int index = 0; constructionQueue != null && index < constructionQueue.Length; index++)
			{
				// A unit is saved under its design's full name, which only the empire's design database knows.
				DepartmentOfIndustry.ConstructibleElement constructibleElement;
				if (constructionQueue.PeekAt(index).ConstructibleElement == null && this.TryGetValue(constructionQueue.PeekAt(index).ConstructibleElementName, out constructibleElement))
				{
					constructionQueue.PeekAt(index).ConstructibleElement = constructibleElement;
				}

				// Each construction is registered whether or not its element was resolved above.
				this.gameEntityRepositoryService.Register(constructionQueue.PeekAt(index));
			}
		}
	}

	protected override void OnRelease()
	{
		this.RemoveConstructionChangeEventHandler<UnitDesign>(this.UnitDesignConstructionChange);
		foreach (ConstructionQueue constructionQueue in this.constructionQueues.Values)
		{
			constructionQueue.Dispose();
		}

		this.constructionQueues.Clear();
		this.contexts.Clear();
		base.OnRelease();
	}

	/// <summary>
	/// Whether the stocks of a construction hold its whole cost (a bought-out construction).
	/// </summary>
	private static bool IsPaid(SimulationObjectWrapper context, Construction construction)
	{
		// Instant and on-completion costs are skipped; the stock at a cost's index holds what was
		// invested in that cost. Example: costs {production 100, money 20 instant}; only index 0
		// is checked, and a stock of 100 returns true.
		IConstructionCost[] costs = construction.ConstructibleElement.Costs;
		bool hasCost = false;
		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			if (costs[index].Instant || costs[index].InstantOnCompletion)
			{
				continue;
			}

			hasCost = true;
			if (construction.CurrentConstructionStock[index].Stock < DepartmentOfTheTreasury.GetProductionCostWithBonus(context.SimulationObject, construction.ConstructibleElement, costs[index]))
			{
				return false;
			}
		}

		// False when every cost is instant or on completion, so such a construction is not pulled
		// out of the queue here; it completes when it reaches the head.
		return hasCost;
	}

	private static bool IsOfCategory(global::ConstructibleElement constructibleElement, StaticString[] categories)
	{
		// A null or empty category list matches every element.
		return categories == null || categories.Length == 0 || Array.Exists(categories, category => constructibleElement.Category == category);
	}

	/// <summary>
	/// Each turn, the head of each queue takes from its context's stocks what its costs still lack; a paid one is
	/// completed and the next one starts.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ComputeCityProduction(string context, string name)
	{
		// Iterates over a snapshot, so completion handlers that add or remove queues do not break
		// the enumeration.
		foreach (KeyValuePair<GameEntityGUID, ConstructionQueue> pair in this.constructionQueues.ToArray())
		{
			SimulationObjectWrapper constructionContext;
			if (!this.contexts.TryGetValue(pair.Key, out constructionContext))
			{
				continue;
			}

			ConstructionQueue constructionQueue = pair.Value;
			// Paid constructions anywhere in the queue (bought out) complete first; the ToArray
			// snapshot lets Remove change the queue during the loop.
			foreach (Construction boughtOut in constructionQueue.PendingConstructions.Where(match => DepartmentOfIndustry.IsPaid(constructionContext, match)).ToArray())
			{
				constructionQueue.Remove(boughtOut);
				this.OnConstructionChange(ConstructionChangeEventAction.Completed, constructionContext, boughtOut);
			}

			Construction construction = constructionQueue.Peek();
			// After a completion the next head draws on the stocks that remain in the same turn:
			// with 150 production in stock and a head costing 100, the head completes and the next
			// one gets the other 50. The loop stops at the first head that is not fully paid.
			while (construction != null)
			{
				if (!this.InvestInConstruction(constructionContext, construction))
				{
					break;
				}

				constructionQueue.Dequeue();
				this.OnConstructionChange(ConstructionChangeEventAction.Completed, constructionContext, construction);
				construction = constructionQueue.Peek();
			}

			constructionQueue.UpdateConstructionsProgress();
		}

		yield break;
	}

	/// <summary>
	/// Moves what the context holds of each cost's resource into the construction, up to the cost; true once every
	/// cost is paid (the costs due on completion are then paid too).
	/// </summary>
	private bool InvestInConstruction(SimulationObjectWrapper context, Construction construction)
	{
		// Costs are paired with stocks by index, as in IsPaid.
		IConstructionCost[] costs = construction.ConstructibleElement.Costs;
		bool paid = true;
		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			if (costs[index].Instant || costs[index].InstantOnCompletion)
			{
				continue;
			}

			float cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(context.SimulationObject, construction.ConstructibleElement, costs[index]);
			ConstructionResourceStock stock = construction.CurrentConstructionStock[index];
			// Example: cost 100, stock 30, 50 available: missing is 70, invested is min(70, 50) =
			// 50, the stock becomes 80 and 20 is still missing.
			float missing = cost - stock.Stock;
			if (missing > 0f)
			{
				float available;
				if (this.departmentOfTheTreasury.TryGetResourceStockValue(context.SimulationObject, costs[index].ResourceName, out available, false) && available > 0f)
				{
					float invested = Math.Min(missing, available);
					// The negative amount draws the resource out of the context; if the transfer
					// fails the stock and missing stay unchanged.
					if (this.departmentOfTheTreasury.TryTransferResources(context, costs[index].ResourceName, -invested))
					{
						stock.Stock += invested;
						missing -= invested;
					}
				}
			}

			// Every normal cost is visited even after one falls short, so each resource still
			// receives its investment this turn.
			paid &= missing <= 0f;
		}

		if (!paid)
		{
			// Unpaid: the on-completion costs are neither checked nor charged.
			return false;
		}

		// All on-completion costs are checked before any is charged, so none is taken when a later
		// one cannot be paid; the construction then stays at the head with its stocks kept and is
		// retried at the next turn's end.
		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			if (!costs[index].InstantOnCompletion)
			{
				continue;
			}

			// Negated because a withdrawal is a negative transfer.
			float cost = -DepartmentOfTheTreasury.GetProductionCostWithBonus(context.SimulationObject, construction.ConstructibleElement, costs[index]);
			if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(context, costs[index].ResourceName, ref cost))
			{
				return false;
			}
		}

		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			if (costs[index].InstantOnCompletion)
			{
				// The cost is computed again here; the return of the transfer is not checked.
				float cost = -DepartmentOfTheTreasury.GetProductionCostWithBonus(context.SimulationObject, construction.ConstructibleElement, costs[index]);
				this.departmentOfTheTreasury.TryTransferResources(context, costs[index].ResourceName, cost);
			}
		}

		return true;
	}

	private void OnConstructionChange(ConstructionChangeEventAction action, SimulationObjectWrapper context, Construction construction)
	{
		// The runtime type of the element selects the handlers, so a subclass also reaches the
		// handlers of its base types.
		Type constructibleType = construction.ConstructibleElement.GetType();
		ConstructionChangeEventArgs eventArgs = new ConstructionChangeEventArgs(action, context, construction);
		// A snapshot, so a handler may add or remove handlers while they are being called.
		foreach (KeyValuePair<Type, EventHandler<ConstructionChangeEventArgs>> pair in this.constructionChangeEventHandlers.ToArray())
		{
			if (pair.Key.IsAssignableFrom(constructibleType))
			{
				pair.Value(this, eventArgs);
			}
		}

		if (action == ConstructionChangeEventAction.Completed)
		{
			// Only completions are announced; contexts come from AddQueueTo, which requires
			// IGameEntity, or from cities.
			Services.GetService<IEventService>().Notify(new EventConstructionEnded(base.Empire, ((IGameEntity)context).GUID, construction.ConstructibleElement));
		}
	}

	/// <summary>
	/// A finished unit joins the garrison of the city that built it; it takes the construction's GUID (so the AI
	/// economy layer finds its unit request's element produced).
	/// </summary>
	private void UnitDesignConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
		City city = e.Context as City;
		UnitDesign unitDesign = e.Construction.ConstructibleElement as UnitDesign;
		if (e.Action != ConstructionChangeEventAction.Completed || city == null || unitDesign == null)
		{
			return;
		}

		// The construction's GUID is released before the unit is created with that same GUID and
		// registered, so the GUID passes from construction to unit.
		this.gameEntityRepositoryService.Unregister(e.Construction.GUID);
		Unit unit = DepartmentOfDefense.CreateUnitByDesign(e.Construction.GUID, unitDesign);
		city.AddUnit(unit);
		this.gameEntityRepositoryService.Register(unit);
		city.Refresh(false);
	}

	private bool TryGetQueue(GameEntityGUID contextGUID, out SimulationObjectWrapper context, out ConstructionQueue constructionQueue)
	{
		context = null;
		constructionQueue = null;
		// Both maps must hold the GUID; otherwise the outs are null and the order is refused or
		// ignored.
		return this.contexts.TryGetValue(contextGUID, out context) && this.constructionQueues.TryGetValue(contextGUID, out constructionQueue);
	}

	private bool QueueConstructionPreprocessor(OrderQueueConstruction order)
	{
		SimulationObjectWrapper context;
		ConstructionQueue constructionQueue;
		DepartmentOfIndustry.ConstructibleElement constructibleElement;
		if (!this.TryGetQueue(order.ContextGUID, out context, out constructionQueue) || !this.TryGetValue(order.ConstructibleElementName, out constructibleElement))
		{
			return false;
		}

		// Uniqueness is checked against this queue only; the built-improvement test below covers
		// the city.
		if (constructibleElement.IsUnique && constructionQueue.Contains(constructibleElement))
		{
			return false;
		}

		City city = context as City;
		if (city != null)
		{
			// Prerequisites and the built-improvement test apply only to cities.
			if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(city, constructibleElement, new string[0]))
			{
				return false;
			}

			CityImprovementDefinition cityImprovementDefinition = constructibleElement as CityImprovementDefinition;
			if (cityImprovementDefinition != null && city.CityImprovements.Any(match => match.CityImprovementDefinition.Name == cityImprovementDefinition.Name))
			{
				return false;
			}
		}

		IConstructionCost[] costs = constructibleElement.Costs;
		// Instant costs are only checked here; their amounts travel in the order and are charged
		// by the processor. Example: an instant cost of 30 gives cost -30 and a recorded stock of
		// 30.
		List<ConstructionResourceStock> instantStocks = new List<ConstructionResourceStock>();
		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			if (!costs[index].Instant)
			{
				continue;
			}

			float cost = -DepartmentOfTheTreasury.GetProductionCostWithBonus(context.SimulationObject, constructibleElement, costs[index]);
			// Each instant cost is checked on its own, so two instant costs in the same resource
			// are each compared with the whole stock.
			if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(context, costs[index].ResourceName, ref cost))
			{
				return false;
			}

			instantStocks.Add(new ConstructionResourceStock(costs[index].ResourceName) { Stock = -cost });
		}

		order.ResourceStocks = instantStocks.ToArray();
		// The GUID is chosen here so the order carries it; the processor builds the construction
		// under it.
		order.ConstructionGameEntityGUID = this.gameEntityRepositoryService.GenerateGUID();
		return true;
	}

	private IEnumerator QueueConstructionProcessor(OrderQueueConstruction order)
	{
		SimulationObjectWrapper context;
		ConstructionQueue constructionQueue;
		DepartmentOfIndustry.ConstructibleElement constructibleElement;
		if (!this.TryGetQueue(order.ContextGUID, out context, out constructionQueue) || !this.TryGetValue(order.ConstructibleElementName, out constructibleElement))
		{
			yield break;
		}

		global::Empire empire = base.Empire as global::Empire;
		// An empty name is used when the faction has no affinity mapping.
		StaticString affinityMappingName = (empire.Faction.AffinityMapping == null) ? StaticString.Empty : empire.Faction.AffinityMapping.Name;
		Construction construction = Construction.Instantiate(constructibleElement, order.ConstructionGameEntityGUID, affinityMappingName);
		construction.WorldPosition = order.WorldPosition;
		IConstructionCost[] costs = constructibleElement.Costs;
		// stockIndex walks ResourceStocks in the order the preprocessor filled it, one per instant
		// cost, while index places each amount at its cost's slot. Example: costs {production,
		// money 30 instant} put 30 in slot 1 and draw 30 money from the context.
		for (int index = 0, stockIndex = 0; costs != null && index < costs.Length; index++)
		{
			if (costs[index].Instant && order.ResourceStocks != null && stockIndex < order.ResourceStocks.Length)
			{
				ConstructionResourceStock stock = order.ResourceStocks[stockIndex++];
				this.departmentOfTheTreasury.TryTransferResources(context, stock.PropertyName, -stock.Stock);
				// Recording the charged amount as already invested lets a cancellation return it.
				construction.CurrentConstructionStock[index].Stock = stock.Stock;
			}
		}

		// New constructions go to the end of the queue; they are registered before handlers hear
		// of the start.
		constructionQueue.Enqueue(construction);
		constructionQueue.UpdateConstructionsProgress();
		this.gameEntityRepositoryService.Register(construction);
		this.OnConstructionChange(ConstructionChangeEventAction.Started, context, construction);
	}

	private bool MoveConstructionPreprocessor(OrderMoveConstruction order)
	{
		SimulationObjectWrapper context;
		ConstructionQueue constructionQueue;
		if (!this.TryGetQueue(order.ContextGUID, out context, out constructionQueue))
		{
			return false;
		}

		// The wanted index must lie in [0, Length) and the construction must still be in the
		// queue.
		return order.WantedPositionIndex >= 0 && order.WantedPositionIndex < constructionQueue.Length && constructionQueue.Exists(match => match.GUID == order.ConstructionGameEntityGUID);
	}

	private IEnumerator MoveConstructionProcessor(OrderMoveConstruction order)
	{
		SimulationObjectWrapper context;
		ConstructionQueue constructionQueue;
		if (!this.TryGetQueue(order.ContextGUID, out context, out constructionQueue))
		{
			yield break;
		}

		Construction construction = constructionQueue.PendingConstructions.FirstOrDefault(match => match.GUID == order.ConstructionGameEntityGUID);
		// Checked again, since the queue may change between preprocessing and processing.
		if (construction != null && order.WantedPositionIndex >= 0 && order.WantedPositionIndex < constructionQueue.Length)
		{
			constructionQueue.Move(construction, order.WantedPositionIndex);
			constructionQueue.UpdateConstructionsProgress();
		}
	}

	private bool CancelConstructionPreprocessor(OrderCancelConstruction order)
	{
		SimulationObjectWrapper context;
		ConstructionQueue constructionQueue;
		return this.TryGetQueue(order.ContextGUID, out context, out constructionQueue) && constructionQueue.Exists(match => match.GUID == order.ConstructionGameEntityGUID);
	}

	/// <summary>
	/// Takes the construction out of its queue and gives back what was invested in it.
	/// </summary>
	private IEnumerator CancelConstructionProcessor(OrderCancelConstruction order)
	{
		SimulationObjectWrapper context;
		ConstructionQueue constructionQueue;
		if (!this.TryGetQueue(order.ContextGUID, out context, out constructionQueue))
		{
			yield break;
		}

		Construction construction = constructionQueue.PendingConstructions.FirstOrDefault(match => match.GUID == order.ConstructionGameEntityGUID);
		if (construction == null)
		{
			yield break;
		}

		// Every positive stock, including instant costs charged at queueing and stocks filled by a
		// buyout, goes back to the resource named by its PropertyName.
		for (int index = 0; index < construction.CurrentConstructionStock.Length; index++)
		{
			ConstructionResourceStock stock = construction.CurrentConstructionStock[index];
			if (stock.Stock > 0f)
			{
				this.departmentOfTheTreasury.TryTransferResources(context, stock.PropertyName, stock.Stock);
			}
		}

		constructionQueue.Remove(construction);
		constructionQueue.UpdateConstructionsProgress();
		// Unregistered before handlers hear of the cancellation; the unit handler ignores anything
		// that is not a completion.
		this.gameEntityRepositoryService.Unregister(construction.GUID);
		this.OnConstructionChange(ConstructionChangeEventAction.Cancelled, context, construction);
	}

	private bool BuyoutConstructionPreprocessor(OrderBuyoutConstruction order)
	{
		SimulationObjectWrapper context;
		ConstructionQueue constructionQueue;
		if (!this.TryGetQueue(order.ContextGUID, out context, out constructionQueue))
		{
			return false;
		}

		City city = context as City;
		Construction construction = constructionQueue.PendingConstructions.FirstOrDefault(match => match.GUID == order.ConstructionGameEntityGUID);
		// Only cities can buy out, and constructibles tagged TagNoBuyout are refused.
		if (city == null || construction == null || construction.ConstructibleElement.Tags.Contains(global::ConstructibleElement.TagNoBuyout))
		{
			return false;
		}

		// Negative, as a withdrawal from the empire's money rather than the city's; stored in the
		// order so the processor charges the same amount.
		float buyoutCost = -DepartmentOfTheTreasury.GetBuyoutCostWithBonus(city, construction);
		if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(base.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref buyoutCost))
		{
			return false;
		}

		order.BuyoutCost = buyoutCost;
		return true;
	}

	/// <summary>
	/// Pays the buyout from the empire's money and fills the construction's stocks: it completes at the turn's end,
	/// wherever it stands in the queue.
	/// </summary>
	private IEnumerator BuyoutConstructionProcessor(OrderBuyoutConstruction order)
	{
		SimulationObjectWrapper context;
		ConstructionQueue constructionQueue;
		if (!this.TryGetQueue(order.ContextGUID, out context, out constructionQueue))
		{
			yield break;
		}

		Construction construction = constructionQueue.PendingConstructions.FirstOrDefault(match => match.GUID == order.ConstructionGameEntityGUID);
		// If the payment fails, no stock is filled and the construction keeps its progress.
		if (construction == null || !this.departmentOfTheTreasury.TryTransferResources(base.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, order.BuyoutCost))
		{
			yield break;
		}

		IConstructionCost[] costs = construction.ConstructibleElement.Costs;
		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			if (!costs[index].Instant && !costs[index].InstantOnCompletion)
			{
				// Each normal cost's stock is set to its full cost, which makes IsPaid true at the
				// next turn's end.
				construction.CurrentConstructionStock[index].Stock = DepartmentOfTheTreasury.GetProductionCostWithBonus(context.SimulationObject, construction.ConstructibleElement, costs[index]);
			}
		}
	}

	/// <summary>
	/// A constructible of the industry, queued per city.
	/// </summary>
	public abstract class ConstructibleElement : global::ConstructibleElement
	{
		/// <summary>
		/// The queue's items, buildings and notices show a constructible's tooltip (a ConstructibleTooltipData) under the
		/// Constructible class; the constructibles with a class of their own (unit designs) set theirs.
		/// </summary>
		protected ConstructibleElement()
		{
			base.TooltipClass = "Constructible";
		}

		/// <summary>
		/// A unique constructible can stand only once in a queue (and once in a city).
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public bool IsUnique { get; set; }
	}
}
