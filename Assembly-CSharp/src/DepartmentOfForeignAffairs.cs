/*
 * Keeps this empire's diplomatic relation toward every game empire in a list indexed by empire
 * index, which GetDiplomaticRelation grows on demand, and runs the diplomacy orders as
 * preprocessor and processor pairs: the preprocessor validates the order and writes values such as
 * the contract GUID or the empire point costs into it, and the processor applies them. A
 * relation's state change first undoes the ability changes of the state it leaves and then applies
 * those of the new state. SetDiplomaticRelationState also records the turn and raises the event,
 * while loading reapplies states silently. PreFillContract chains a contract creation order and a
 * term change order, and reports through a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Xml;

/// <summary>
/// The empire's diplomacy agency: its relation toward each empire of the game (state, abilities, score), and the
/// processing of the diplomatic orders (contracts made, their terms changed, proposed, signed or refused; relation
/// states changed) on the contracts of the game's diplomacy service.
/// </summary>
[OrderProcessor(typeof(OrderCreateDiplomaticContract), "CreateDiplomaticContract")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractTermsCollection), "ChangeDiplomaticContractTermsCollection")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractState), "ChangeDiplomaticContractState")]
[OrderProcessor(typeof(OrderChangeDiplomaticRelationState), "ChangeDiplomaticRelationState")]
public class DepartmentOfForeignAffairs : Agency, IForeignAffairsManagment
{
	/// <summary>
	/// Entry i always belongs to the empire of index i, because AddDiplomaticRelation is only ever
	/// called with the current count, so the list grows strictly in order and never shrinks.
	/// </summary>
	private readonly List<DiplomaticRelation> diplomaticRelations = new List<DiplomaticRelation>();

	public DepartmentOfForeignAffairs(global::Empire empire)
		: base(empire)
	{
		// The read-only wrapper is a view over the same list, so relations that
		// GetDiplomaticRelation adds later show through it without any reassignment.
		this.DiplomaticRelations = this.diplomaticRelations.AsReadOnly();
	}

	/// <summary>
	/// Only SetDiplomaticRelationState raises this; ApplyDiplomaticRelationState, which loading and
	/// the default Unknown state go through, raises nothing.
	/// </summary>
	public event EventHandler<DiplomaticRelationStateChangeEventArgs> DiplomaticRelationStateChange;

	/// <summary>
	/// One relation a game empire, at the index of that empire (the empire's own holds no state).
	/// </summary>
	public ReadOnlyCollection<DiplomaticRelation> DiplomaticRelations { get; private set; }

	/// <summary>
	/// Null when there is no game service or the game is not a global::Game;
	/// SetDiplomaticRelationState then records turn 0.
	/// </summary>
	private global::Game Game
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			return (gameService == null) ? null : (gameService.Game as global::Game);
		}
	}

	/// <summary>
	/// The empire points that an empire pays for a term: the term's costs in empire points that fall to it.
	/// </summary>
	public static float GetEmpirePointCost(DiplomaticTerm diplomaticTerm, global::Empire empire)
	{
		// Only costs whose resource is empire points count, each valued for the given empire, so a
		// term can cost the proposer and the receiver different amounts. Example: empire point
		// costs worth 10 and 5 to this empire plus any other resource cost give 15.
		float cost = 0f;
		IDiplomaticCost[] costs = diplomaticTerm.Definition.DiplomaticCosts;
		// The null check sits in the loop condition, so a term with no DiplomaticCosts costs 0.
		for (int index = 0; costs != null && index < costs.Length; index++)
		{
			if (costs[index].ResourceName == DepartmentOfTheTreasury.Resources.EmpirePoint)
			{
				cost += costs[index].GetValueFor(empire, diplomaticTerm);
			}
		}
		return cost;
	}

	/// <summary>
	/// An empire besieges the cities of the empires it is at war with, and those of the empires that hold no
	/// diplomacy (minor empires).
	/// </summary>
	public bool CanBesiegeCity(City city)
	{
		global::Empire owner = city.Empire;
		// Without a relation to consult, the answer comes from the owner alone: an own city gives
		// false, while an ownerless city or an empire with no diplomacy agency gives true.
		if (owner == null || owner == base.Empire || owner.GetAgency<DepartmentOfForeignAffairs>() == null)
		{
			return owner != base.Empire;
		}
		// Otherwise only the War state allows a siege; a relation with no state gives false.
		DiplomaticRelation relation = this.GetDiplomaticRelation(owner);
		return relation.State != null && relation.State.Name == DiplomaticRelationState.Names.War;
	}

	public DiplomaticRelation GetDiplomaticRelation(global::Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		// Creates every missing relation up to the asked index. Example: with 2 relations and an
		// empire of index 4, relations 2, 3 and 4 are added, each in the Unknown state except this
		// empire's own.
		while (this.diplomaticRelations.Count <= empire.Index)
		{
			this.AddDiplomaticRelation(this.diplomaticRelations.Count);
		}
		return this.diplomaticRelations[empire.Index];
	}

	public void ApplyDiplomaticRelationAbilityChange(global::Empire empireWithWhichTheAbilityChange, DiplomaticAbilityChange diplomaticAbilityChange)
	{
		// Any operation other than Add is treated as a removal.
		if (diplomaticAbilityChange.Operation == DiplomaticAbilityChange.AbilityOperation.Add)
		{
			this.AddDiplomaticRelationAbility(empireWithWhichTheAbilityChange, diplomaticAbilityChange.DiplomaticAbilityReference);
		}
		else
		{
			this.RemoveDiplomaticRelationAbility(empireWithWhichTheAbilityChange, diplomaticAbilityChange.DiplomaticAbilityReference);
		}
	}

	/// <summary>
	/// A new DiplomaticAbility is built from the reference on each call; the relation itself
	/// decides how to store it.
	/// </summary>
	public void AddDiplomaticRelationAbility(global::Empire empireWithWhichTheAbilityChange, StaticString diplomaticAbilityReference)
	{
		((IDiplomaticRelationManagment)this.GetDiplomaticRelation(empireWithWhichTheAbilityChange)).AddDiplomaticAbility(new DiplomaticAbility(diplomaticAbilityReference));
	}

	public void AddDiplomaticRelationScoreModifier(global::Empire empireWithWhichTheAbilityChange, StaticString diplomaticRelationScoreModifierReference)
	{
		DiplomaticRelationScoreModifierDefinition definition;
		// An unknown modifier reference is ignored without an error.
		if (Databases.GetDatabase<DiplomaticRelationScoreModifierDefinition>(false).TryGetValue(diplomaticRelationScoreModifierReference, out definition))
		{
			((IDiplomaticRelationManagment)this.GetDiplomaticRelation(empireWithWhichTheAbilityChange)).AddScoreModifier(definition, 1f);
		}
	}

	public void RemoveDiplomaticRelationAbility(global::Empire empireWithWhichTheAbilityChange, StaticString diplomaticAbilityReference)
	{
		((IDiplomaticRelationManagment)this.GetDiplomaticRelation(empireWithWhichTheAbilityChange)).RemoveDiplomaticAbility(new DiplomaticAbility(diplomaticAbilityReference));
	}

	/// <summary>
	/// Moves the relation toward an empire into a state of the database: the abilities of the state it leaves are
	/// undone, those of the new one applied, the turn noted; the change is raised (and notified as a game event).
	/// </summary>
	public void SetDiplomaticRelationState(global::Empire empireWithWhichTheStatusChange, StaticString diplomaticRelationStateName, bool notify = true)
	{
		DiplomaticRelationState state;
		// An unknown state name logs an error and leaves the relation, the turn and the listeners
		// untouched.
		if (!Databases.GetDatabase<DiplomaticRelationState>(false).TryGetValue(diplomaticRelationStateName, out state))
		{
			Cyrotor.Diagnostics.Diagnostics.LogError("No diplomatic relation state is named {0}.", diplomaticRelationStateName);
			return;
		}
		DiplomaticRelation relation = this.GetDiplomaticRelation(empireWithWhichTheStatusChange);
		// Captured before ApplyDiplomaticRelationState overwrites it, because both the event and
		// the notification report the state that was left.
		DiplomaticRelationState previousState = relation.State;
		this.ApplyDiplomaticRelationState(empireWithWhichTheStatusChange, state);
		global::Game game = this.Game;
		// The turn is recorded after the state is applied, and only in this path, so reapplying
		// states on load keeps the saved turn.
		relation.TurnAtTheBeginningOfTheState = (game == null) ? 0 : game.Turn;
		if (this.DiplomaticRelationStateChange != null)
		{
			this.DiplomaticRelationStateChange(this, new DiplomaticRelationStateChangeEventArgs(base.Empire as global::Empire, empireWithWhichTheStatusChange, state, previousState));
		}
		IEventService eventService = Services.GetService<IEventService>();
		// The event above goes to any subscriber whatever notify says; notify only controls the
		// game event. A relation that had no state reports an empty previous name.
		if (notify && eventService != null)
		{
			eventService.Notify(new EventDiplomaticRelationStateChange(base.Empire, empireWithWhichTheStatusChange, state.Name, (previousState == null) ? StaticString.Empty : previousState.Name));
		}
	}

	/// <summary>
	/// Puts the relation toward an empire in a state, raising nothing: the abilities of the state it leaves are undone,
	/// those of the new one applied.
	/// </summary>
	private void ApplyDiplomaticRelationState(global::Empire empireWithWhichTheStatusChange, DiplomaticRelationState state)
	{
		DiplomaticRelation relation = this.GetDiplomaticRelation(empireWithWhichTheStatusChange);
		DiplomaticRelationState previousState = relation.State;
		// Reverses each change of the state being left: its additions are removed and its removals
		// are restored, so abilities granted by the old state do not linger. Example: leaving a
		// state that adds X for one that adds Y leaves only Y.
		if (previousState != null && previousState.DiplomaticAbilityChanges != null)
		{
			foreach (DiplomaticAbilityChange change in previousState.DiplomaticAbilityChanges)
			{
				if (change.Operation == DiplomaticAbilityChange.AbilityOperation.Add)
				{
					this.RemoveDiplomaticRelationAbility(empireWithWhichTheStatusChange, change.DiplomaticAbilityReference);
				}
				else
				{
					this.AddDiplomaticRelationAbility(empireWithWhichTheStatusChange, change.DiplomaticAbilityReference);
				}
			}
		}
		// The new state's changes come after the undo, so an ability that both states add ends up
		// present.
		if (state.DiplomaticAbilityChanges != null)
		{
			foreach (DiplomaticAbilityChange change in state.DiplomaticAbilityChanges)
			{
				this.ApplyDiplomaticRelationAbilityChange(empireWithWhichTheStatusChange, change);
			}
		}
		((IDiplomaticRelationManagment)relation).SetDiplomaticRelationState(state);
	}

	/// <summary>
	/// Reads the relations that WriteXml wrote: each one's state, put back with its abilities (nothing is raised), the
	/// turn the state began, and the score.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// The saved count drives the loop and each entry maps to Game.Empires[index], so the file
		// must not hold more relations than the game has empires.
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("DiplomaticRelations");
		for (int index = 0; index < count; index++)
		{
			DiplomaticRelation relation = this.GetDiplomaticRelation(this.Game.Empires[index]);
			// This empire's own relation is written with no State attribute. Other relations
			// already hold Unknown from AddDiplomaticRelation, so a missing or unknown name leaves
			// them in that state.
			string stateName = reader.GetAttribute("State");
			// Read before the state is applied; ApplyDiplomaticRelationState never touches the
			// turn, so the saved value stays.
			relation.TurnAtTheBeginningOfTheState = reader.GetAttribute<int>("TurnAtTheBeginningOfTheState");
			reader.ReadStartElement("DiplomaticRelation");
			DiplomaticRelationState state;
			if (stateName != null && Databases.GetDatabase<DiplomaticRelationState>(false).TryGetValue(stateName, out state))
			{
				// Applying undoes the Unknown state's ability changes before the saved state's are
				// applied, as in any live change.
				this.ApplyDiplomaticRelationState(this.Game.Empires[index], state);
			}
			// The saved Score element is read with the relation's current score passed by
			// reference.
			DiplomaticRelationScore score = relation.RelationScore;
			reader.ReadElementSerializable("Score", ref score);
			reader.ReadEndElement("DiplomaticRelation");
		}
		reader.ReadEndElement("DiplomaticRelations");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("DiplomaticRelations");
		// The count is the list size, which can fall short of the number of empires when not every
		// relation was requested; OnLoadGame completes the list after loading.
		writer.WriteAttributeString("Count", this.diplomaticRelations.Count);
		foreach (DiplomaticRelation relation in this.diplomaticRelations)
		{
			writer.WriteStartElement("DiplomaticRelation");
			// A relation with no state, such as this empire's own, writes a null State.
			writer.WriteAttributeString("State", (relation.State != null) ? relation.State.Name.ToString() : null);
			writer.WriteAttributeString("TurnAtTheBeginningOfTheState", relation.TurnAtTheBeginningOfTheState);
			DiplomaticRelationScore score = relation.RelationScore;
			writer.WriteElementSerializable("Score", ref score);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		global::Game thisGame = game as global::Game;
		if (thisGame != null && thisGame.Empires != null)
		{
			// Asking for the last empire's relation makes the list grow to one entry per game
			// empire, including any that the save did not cover.
			this.GetDiplomaticRelation(thisGame.Empires[thisGame.Empires.Length - 1]);
		}
	}

	/// <summary>
	/// Appends to terms those of the definition that the provider can give the receiver in the contract: the change to
	/// the definition's relation state, each technology the provider has and the receiver has not, each tradable
	/// resource, each kind of booster of the provider's vault, each city of the provider. None when the provider does
	/// not meet the definition's prerequisites.
	/// </summary>
	public static void GetDiplomaticTerms(DiplomaticTermDefinition definition, DiplomaticContract contract, global::Empire empireWhichProvides, global::Empire empireWhichReceives, ref List<DiplomaticTerm> terms)
	{
		// Prerequisites are checked for the provider only; when they fail, nothing is appended.
		if (!DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empireWhichProvides, definition, "Prerequisite"))
		{
			return;
		}
		// Each term records the contract's proposer as well as its provider and receiver.
		global::Empire empireWhichProposes = contract.EmpireWhichProposes;
		if (definition is DiplomaticTermDiplomaticRelationStateDefinition)
		{
			DiplomaticTermDiplomaticRelationStateDefinition stateDefinition = (DiplomaticTermDiplomaticRelationStateDefinition)definition;
			DiplomaticRelation relation = empireWhichProvides.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(empireWhichReceives);
			// The state term is offered only when the provider's relation is not already in that
			// state; a relation with no state counts as not in it.
			if (relation == null || relation.State == null || relation.State.Name != stateDefinition.DiplomaticRelationStateReference)
			{
				terms.Add(new DiplomaticTermDiplomaticRelationState(stateDefinition, empireWhichProposes, empireWhichProvides, empireWhichReceives));
			}
		}
		else if (definition is DiplomaticTermTechnologyExchangeDefinition)
		{
			DepartmentOfScience provider = empireWhichProvides.GetAgency<DepartmentOfScience>();
			DepartmentOfScience receiver = empireWhichReceives.GetAgency<DepartmentOfScience>();
			IDatabase<DepartmentOfScience.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfScience.ConstructibleElement>(false);
			// A missing database or science agency on either side gives an empty loop and no
			// terms.
			foreach (DepartmentOfScience.ConstructibleElement technology in (database != null && provider != null && receiver != null) ? database.GetValues() : new DepartmentOfScience.ConstructibleElement[0])
			{
				TechnologyDefinition technologyDefinition = technology as TechnologyDefinition;
				// Only technology definitions that the provider has researched and the receiver
				// has not are offered; other constructibles are skipped.
				if (technologyDefinition != null && provider.GetTechnologyState(technology) == DepartmentOfScience.ConstructibleElement.State.Researched && receiver.GetTechnologyState(technology) != DepartmentOfScience.ConstructibleElement.State.Researched)
				{
					terms.Add(new DiplomaticTermTechnologyExchange((DiplomaticTermTechnologyExchangeDefinition)definition, empireWhichProposes, empireWhichProvides, empireWhichReceives, technologyDefinition));
				}
			}
		}
		else if (definition is DiplomaticTermResourceExchangeDefinition)
		{
			DiplomaticTermResourceExchangeDefinition resourceDefinition = (DiplomaticTermResourceExchangeDefinition)definition;
			if (resourceDefinition.TradableResources != null && resourceDefinition.TradableResources.TradableResourceReferences != null)
			{
				// One term per tradable resource reference, added without looking at either
				// empire's stock.
				foreach (Cyrotor.Unity.Xml.XmlNamedReference resource in resourceDefinition.TradableResources.TradableResourceReferences)
				{
					terms.Add(new DiplomaticTermResourceExchange(resourceDefinition, empireWhichProposes, empireWhichProvides, empireWhichReceives, resource.Name));
				}
			}
		}
		else if (definition is DiplomaticTermBoosterExchangeDefinition)
		{
			DepartmentOfEducation education = empireWhichProvides.GetAgency<DepartmentOfEducation>();
			List<VaultItem> boosters = (education != null) ? education.GetVaultItems<Cyrotor.Endless.Fantasy.BoosterDefinition>() : new List<VaultItem>();
			// Boosters are grouped by constructible name. Example: three vault items of one
			// booster and one of another give two terms, the first carrying three GUIDs.
			foreach (IGrouping<StaticString, VaultItem> group in boosters.GroupBy(item => item.Constructible.Name))
			{
				terms.Add(new DiplomaticTermBoosterExchange((DiplomaticTermBoosterExchangeDefinition)definition, empireWhichProposes, empireWhichProvides, empireWhichReceives, group.Select(item => item.GUID).ToArray(), group.Key));
			}
		}
		else if (definition is DiplomaticTermCityExchangeDefinition)
		{
			DepartmentOfTheInterior interior = empireWhichProvides.GetAgency<DepartmentOfTheInterior>();
			// One term per city of the provider; no city gives no term.
			foreach (City city in (interior != null) ? (IEnumerable<City>)interior.Cities : new City[0])
			{
				terms.Add(new DiplomaticTermCityExchange((DiplomaticTermCityExchangeDefinition)definition, empireWhichProposes, empireWhichProvides, empireWhichReceives, city.GUID));
			}
		}
	}

	/// <summary>
	/// Gets a contract in the making with the other empire (creates one when there is none) and puts in it the term that
	/// sets the relation to the state; the callback gets the contract, or null when it could not be made.
	/// </summary>
	public void PreFillContract(global::Empire otherEmpire, Action<DiplomaticContract> callback, StaticString diplomaticRelationStateName)
	{
		IGameService gameService = Services.GetService<IGameService>();
		IDiplomacyService diplomacyService = gameService.Game.Services.GetService<IDiplomacyService>();
		PlayerController playerController = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
		global::Empire empire = (global::Empire)base.Empire;
		DiplomaticContract contract;
		// Both orders of the pair are tried, so a contract that the other empire started is reused
		// too.
		if (diplomacyService.TryGetActiveDiplomaticContract(empire, otherEmpire, out contract) || diplomacyService.TryGetActiveDiplomaticContract(otherEmpire, empire, out contract))
		{
			this.FillContract(playerController, contract, otherEmpire, callback, diplomaticRelationStateName);
			return;
		}
		Ticket ticket;
		// With no contract yet, a creation order is posted and the rest happens in the ticket
		// callback. Only this empire to the other is looked up there, the direction the order
		// created, and failure hands null to the callback.
		playerController.PostOrder(new OrderCreateDiplomaticContract(empire, otherEmpire), out ticket, (sender, e) =>
		{
			if (diplomacyService.TryGetActiveDiplomaticContract(empire, otherEmpire, out contract))
			{
				this.FillContract(playerController, contract, otherEmpire, callback, diplomaticRelationStateName);
			}
			else
			{
				callback(null);
			}
		});
	}

	private void FillContract(PlayerController playerController, DiplomaticContract contract, global::Empire otherEmpire, Action<DiplomaticContract> callback, StaticString diplomaticRelationStateName)
	{
		IDatabase<DepartmentOfForeignAffairs.ConstructibleElement> database = Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>(false);
		DiplomaticTermDiplomaticRelationStateDefinition definition = (database != null) ? database.GetValues().OfType<DiplomaticTermDiplomaticRelationStateDefinition>().FirstOrDefault(match => match.DiplomaticRelationStateReference == diplomaticRelationStateName) : null;
		// With no matching term definition, or a contract past negotiation, the callback still
		// gets the contract, unchanged, not null.
		if (definition == null || contract.State != DiplomaticContractState.Negotiation)
		{
			callback(contract);
			return;
		}
		// The term makes this empire the provider and the other the receiver.
		DiplomaticTerm term = new DiplomaticTermDiplomaticRelationState(definition, contract.EmpireWhichProposes, (global::Empire)base.Empire, otherEmpire);
		// An equal term already in the contract means no order is posted, so repeated calls add no
		// duplicate.
		if (contract.Terms.Any(match => match.Equals(term)))
		{
			callback(contract);
			return;
		}
		Ticket ticket;
		// The callback gets the contract when the order completes, whatever its outcome, since the
		// handler does not inspect the result.
		playerController.PostOrder(new OrderChangeDiplomaticContractTermsCollection(contract, new DiplomaticTermChange[] { DiplomaticTermChange.Add(term) }), out ticket, (sender, e) => callback(contract));
	}

	/// <summary>
	/// A new relation starts in the Unknown state; the empire's own relation holds none.
	/// </summary>
	private void AddDiplomaticRelation(int otherEmpireIndex)
	{
		DiplomaticRelation relation = new DiplomaticRelation(base.Empire.Index, otherEmpireIndex);
		DiplomaticRelationState unknown;
		// This empire's own relation gets no state; if Unknown is missing from the database, other
		// relations also stay without a state.
		if (otherEmpireIndex != base.Empire.Index && Databases.GetDatabase<DiplomaticRelationState>(false).TryGetValue(DiplomaticRelationState.Names.Unknown, out unknown))
		{
			((IDiplomaticRelationManagment)relation).SetDiplomaticRelationState(unknown);
		}
		this.diplomaticRelations.Add(relation);
	}

	private static IDiplomacyControl GetDiplomacyControl()
	{
		IGameService gameService = Services.GetService<IGameService>();
		// Null when the diplomacy service does not implement IDiplomacyControl; the processors
		// call it directly.
		return gameService.Game.Services.GetService<IDiplomacyService>() as IDiplomacyControl;
	}

	private static bool TryGetContract(GameEntityGUID guid, out DiplomaticContract contract)
	{
		IGameService gameService = Services.GetService<IGameService>();
		return gameService.Game.Services.GetService<IDiplomaticContractRepositoryService>().TryGetValue(guid, out contract);
	}

	private static bool TryGetEmpire(int empireIndex, out global::Empire empire)
	{
		IGameService gameService = Services.GetService<IGameService>();
		global::Game game = gameService.Game as global::Game;
		// An out-of-range index, negative included, gives null and false, so the preprocessors
		// reject bad indices.
		empire = (empireIndex >= 0 && empireIndex < game.Empires.Length) ? game.Empires[empireIndex] : null;
		return empire != null;
	}

	#region Order processors

	/// <summary>
	/// Two different empires that hold no contract in the making between them get one; its GUID is the server's.
	/// </summary>
	private bool CreateDiplomaticContractPreprocessor(OrderCreateDiplomaticContract order)
	{
		global::Empire empireWhichInitiated;
		global::Empire empireWhichReceives;
		// Both indices must resolve to existing empires, and those empires must differ.
		if (!DepartmentOfForeignAffairs.TryGetEmpire(order.EmpireWhichInitiatedIndex, out empireWhichInitiated) || !DepartmentOfForeignAffairs.TryGetEmpire(order.EmpireWhichReceivesIndex, out empireWhichReceives) || empireWhichInitiated == empireWhichReceives)
		{
			return false;
		}
		DiplomaticContract contract;
		IGameService gameService = Services.GetService<IGameService>();
		// Only a contract from the initiator to the receiver blocks a new one here.
		if (gameService.Game.Services.GetService<IDiplomacyService>().TryGetActiveDiplomaticContract(empireWhichInitiated, empireWhichReceives, out contract))
		{
			return false;
		}
		// Generated in the preprocessor and carried in the order, so the processor registers the
		// GUID the order holds instead of making its own.
		order.ContractGUID = gameService.Game.Services.GetService<IGameEntityRepositoryService>().GenerateGUID();
		return true;
	}

	private IEnumerator CreateDiplomaticContractProcessor(OrderCreateDiplomaticContract order)
	{
		global::Empire empireWhichInitiated;
		global::Empire empireWhichReceives;
		// The results are not checked here, since the preprocessor already resolved both indices.
		DepartmentOfForeignAffairs.TryGetEmpire(order.EmpireWhichInitiatedIndex, out empireWhichInitiated);
		DepartmentOfForeignAffairs.TryGetEmpire(order.EmpireWhichReceivesIndex, out empireWhichReceives);
		IGameService gameService = Services.GetService<IGameService>();
		IDiplomaticContractRepositoryControl repository = gameService.Game.Services.GetService<IDiplomaticContractRepositoryService>() as IDiplomaticContractRepositoryControl;
		// Once registered, the contract can be found by TryGetContract under the order's GUID.
		repository.Register(new DiplomaticContract(order.ContractGUID, empireWhichInitiated, empireWhichReceives));
		yield break;
	}

	/// <summary>
	/// The terms of a contract change only while it is negotiated.
	/// </summary>
	private bool ChangeDiplomaticContractTermsCollectionPreprocessor(OrderChangeDiplomaticContractTermsCollection order)
	{
		DiplomaticContract contract;
		return DepartmentOfForeignAffairs.TryGetContract(order.ContractGUID, out contract) && contract.State == DiplomaticContractState.Negotiation;
	}

	private IEnumerator ChangeDiplomaticContractTermsCollectionProcessor(OrderChangeDiplomaticContractTermsCollection order)
	{
		DiplomaticContract contract;
		if (DepartmentOfForeignAffairs.TryGetContract(order.ContractGUID, out contract))
		{
			// Term changes are applied in the order they appear in the order.
			for (int index = 0; index < order.DiplomaticTermChanges.Length; index++)
			{
				((IDiplomaticContractManagement)contract).ApplyDiplomaticTermChange(order.DiplomaticTermChanges[index]);
			}
		}
		yield break;
	}

	/// <summary>
	/// A negotiated contract with terms is proposed; a proposed one is signed, refused, ignored or sent back to
	/// negotiation. Signing costs each side the empire points of the terms, which it must have.
	/// </summary>
	private bool ChangeDiplomaticContractStatePreprocessor(OrderChangeDiplomaticContractState order)
	{
		DiplomaticContract contract;
		if (!DepartmentOfForeignAffairs.TryGetContract(order.ContractGUID, out contract))
		{
			return false;
		}
		// Allowed transitions: Proposed only from Negotiation with at least one term; Signed,
		// Refused, Ignored and back to Negotiation only from Proposed. Any other target state
		// passes this switch unchecked.
		switch (order.DiplomaticContractNewState)
		{
		case DiplomaticContractState.Proposed:
			if (contract.State != DiplomaticContractState.Negotiation || contract.Terms.Count == 0)
			{
				return false;
			}
			break;
		case DiplomaticContractState.Signed:
		case DiplomaticContractState.Refused:
		case DiplomaticContractState.Ignored:
		case DiplomaticContractState.Negotiation:
			if (contract.State != DiplomaticContractState.Proposed)
			{
				return false;
			}
			break;
		}
		if (order.DiplomaticContractNewState == DiplomaticContractState.Signed)
		{
			float proposesCost = 0f;
			float receivesCost = 0f;
			// Each side's cost is summed over all terms. Example: two terms costing the proposer
			// 10 and 20 and the receiver 0 and 5 give 30 and 5.
			foreach (DiplomaticTerm term in contract.Terms)
			{
				proposesCost += DepartmentOfForeignAffairs.GetEmpirePointCost(term, contract.EmpireWhichProposes);
				receivesCost += DepartmentOfForeignAffairs.GetEmpirePointCost(term, contract.EmpireWhichReceives);
			}
			// Stored in the order before the affordability check, so the processor pays exactly
			// these amounts without recomputing them.
			order.EmpireWhichProposesEmpirePointCost = proposesCost;
			order.EmpireWhichReceivesEmpirePointCost = receivesCost;
			// The contract is signed only when both sides can pay their share.
			if (!DepartmentOfForeignAffairs.CanPay(contract.EmpireWhichProposes, proposesCost) || !DepartmentOfForeignAffairs.CanPay(contract.EmpireWhichReceives, receivesCost))
			{
				return false;
			}
		}
		return true;
	}

	private IEnumerator ChangeDiplomaticContractStateProcessor(OrderChangeDiplomaticContractState order)
	{
		DiplomaticContract contract;
		if (DepartmentOfForeignAffairs.TryGetContract(order.ContractGUID, out contract))
		{
			if (order.DiplomaticContractNewState == DiplomaticContractState.Signed)
			{
				// Payment happens before the state change and only for signing; the other
				// transitions cost nothing.
				DepartmentOfForeignAffairs.Pay(contract.EmpireWhichProposes, order.EmpireWhichProposesEmpirePointCost);
				DepartmentOfForeignAffairs.Pay(contract.EmpireWhichReceives, order.EmpireWhichReceivesEmpirePointCost);
			}
			// The diplomacy control performs the actual change of the contract's state.
			DepartmentOfForeignAffairs.GetDiplomacyControl().SetDiplomaticContractState(contract, order.DiplomaticContractNewState);
		}
		yield break;
	}

	private bool ChangeDiplomaticRelationStatePreprocessor(OrderChangeDiplomaticRelationState order)
	{
		global::Empire initiator;
		global::Empire target;
		DiplomaticRelationState state;
		// The new state name must exist in the database; the looked-up state itself is discarded.
		return DepartmentOfForeignAffairs.TryGetEmpire(order.InitiatorEmpireIndex, out initiator) && DepartmentOfForeignAffairs.TryGetEmpire(order.TargetEmpireIndex, out target) && initiator != target && Databases.GetDatabase<DiplomaticRelationState>(false).TryGetValue(order.NewDiplomaticRelationStateName, out state);
	}

	private IEnumerator ChangeDiplomaticRelationStateProcessor(OrderChangeDiplomaticRelationState order)
	{
		global::Empire initiator;
		global::Empire target;
		if (DepartmentOfForeignAffairs.TryGetEmpire(order.InitiatorEmpireIndex, out initiator) && DepartmentOfForeignAffairs.TryGetEmpire(order.TargetEmpireIndex, out target))
		{
			// The change is made through the diplomacy control for the pair of empires, not by
			// calling this agency's SetDiplomaticRelationState.
			DepartmentOfForeignAffairs.GetDiplomacyControl().SetDiplomaticRelationStateBetweenEmpires(initiator, target, order.NewDiplomaticRelationStateName);
		}
		yield break;
	}

	private static bool CanPay(global::Empire empire, float empirePoints)
	{
		float stock;
		DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
		// A cost of zero or less is always affordable, even without a treasury; otherwise the
		// empire point stock must be readable and at least the cost.
		return empirePoints <= 0f || (treasury != null && treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, out stock) && stock >= empirePoints);
	}

	private static void Pay(global::Empire empire, float empirePoints)
	{
		// A negative transfer withdraws the points; costs of zero or less are skipped, matching
		// CanPay.
		if (empirePoints > 0f)
		{
			empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpirePoint, -empirePoints);
		}
	}

	#endregion

	/// <summary>
	/// A diplomatic term definition (the diplomacy's constructibles).
	/// </summary>
	public abstract class ConstructibleElement : global::ConstructibleElement
	{
	}
}
