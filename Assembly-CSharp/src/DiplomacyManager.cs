/*
 * Keeps the game's diplomatic contracts in a dictionary keyed by GUID, and raises
 * DiplomaticContractRepositoryChange when contracts are registered, unregistered or cleared.
 * ReadXml registers each saved contract through Register, so loading raises one Add event per
 * contract. Contract state changes go through SetDiplomaticContractState, which applies term
 * effects on signing and then notifies the event service. At the server's turn start, relation
 * states whose automatic transition is due are not changed here: OnServerBeginTurn posts an order
 * through the "server" player controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// The game's diplomacy: the repository of its diplomatic contracts, their state changes (a signed contract applies its
/// terms' effects), the relation state set on both empires at once, and at the server's turn start the relation
/// states' automatic transitions. The contracts are saved with the game.
/// </summary>
public class DiplomacyManager : GameAncillary, IDiplomacyService, IDiplomacyControl, IDiplomaticContractRepositoryService, IDiplomaticContractRepositoryControl, IXmlSerializable
{
	private readonly Dictionary<ulong, DiplomaticContract> diplomaticContracts = new Dictionary<ulong, DiplomaticContract>();

	public event EventHandler<DiplomaticContractRepositoryChangeEventArgs> DiplomaticContractRepositoryChange;

	public int Count
	{
		get
		{
			return this.diplomaticContracts.Count;
		}
	}

	public IGameEntity this[GameEntityGUID guid]
	{
		get
		{
			// Throws KeyNotFoundException for an unknown GUID; use TryGetValue when absence is
			// possible.
			return this.diplomaticContracts[guid];
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IDiplomacyService>(this);
		serviceContainer.AddService<IDiplomaticContractRepositoryService>(this);
	}

	public void Clear()
	{
		this.diplomaticContracts.Clear();
		// A clear concerns no single contract, so the event carries GUID 0.
		this.OnDiplomaticContractRepositoryChange(DiplomaticContractRepositoryChangeAction.Clear, 0ul);
	}

	public bool Contains(GameEntityGUID guid)
	{
		return this.diplomaticContracts.ContainsKey(guid);
	}

	public IEnumerable<DiplomaticContract> FindAll(Predicate<DiplomaticContract> match)
	{
		// ToList copies the matches, so callers may Register or Unregister while iterating the
		// result.
		return this.diplomaticContracts.Values.Where(contract => match(contract)).ToList();
	}

	public IEnumerator<KeyValuePair<ulong, DiplomaticContract>> GetEnumerator()
	{
		return this.diplomaticContracts.GetEnumerator();
	}

	IEnumerator<DiplomaticContract> IEnumerable<DiplomaticContract>.GetEnumerator()
	{
		return this.diplomaticContracts.Values.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.diplomaticContracts.GetEnumerator();
	}

	/// <summary>
	/// Each major empire's relations whose state has an automatic transition and has lasted its turns move on, by an
	/// order of the server.
	/// </summary>
	public void OnServerBeginTurn()
	{
		IPlayerControllerRepositoryControl playerControllers = (base.Game == null) ? null : (base.Game.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl);
		// Returns without posting anything when there is no game, no player controller repository,
		// or no controller with the id "server".
		PlayerController server = (playerControllers == null) ? null : playerControllers.GetPlayerControllerById("server");
		if (server == null)
		{
			return;
		}
		foreach (Empire empire in base.Game.Empires)
		{
			// Empires without a foreign affairs agency hold no relations and are skipped.
			DepartmentOfForeignAffairs foreignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
			if (foreignAffairs == null)
			{
				continue;
			}
			foreach (DiplomaticRelation relation in foreignAffairs.DiplomaticRelations)
			{
				// Both empires hold the pair; the lower index posts it.
				if (relation.OtherEmpireIndex <= empire.Index || relation.State == null || relation.State.AutomaticTransition == null)
				{
					continue;
				}
				DiplomaticRelationState.Transition transition = relation.State.AutomaticTransition;
				// Example: a state begun on turn 10 with a TurnDurationPrerequisite of 5 is due
				// from turn 15 (15 - 10 = 5 >= 5).
				if (base.Game.Turn - relation.TurnAtTheBeginningOfTheState >= transition.TurnDurationPrerequisite)
				{
					server.PostOrder(new OrderChangeDiplomaticRelationState(empire.Index, relation.OtherEmpireIndex, transition.DestinationState));
				}
			}
		}
	}

	/// <summary>
	/// Reads the saved contracts into the repository.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
		// Exactly Count contracts are read, so the saved Count must match the number of elements
		// written.
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("DiplomaticContracts");
		for (int index = 0; index < count; index++)
		{
			DiplomaticContract diplomaticContract = null;
			reader.ReadElementSerializable(ref diplomaticContract);
			// Register throws on a null contract or a duplicate GUID, and this aborts the load.
			this.Register(diplomaticContract);
		}
		reader.ReadEndElement("DiplomaticContracts");
	}

	public void Register(DiplomaticContract diplomaticContract)
	{
		if (diplomaticContract == null)
		{
			throw new ArgumentNullException("diplomaticContract");
		}
		// Dictionary.Add throws ArgumentException when the GUID is already registered.
		this.diplomaticContracts.Add(diplomaticContract.GUID, diplomaticContract);
		this.OnDiplomaticContractRepositoryChange(DiplomaticContractRepositoryChangeAction.Add, diplomaticContract.GUID);
	}

	/// <summary>
	/// A signed contract applies the effects of its terms; every change is notified as a game event.
	/// </summary>
	public void SetDiplomaticContractState(DiplomaticContract diplomaticContract, DiplomaticContractState destinationState)
	{
		// The old state is captured before the change, so the event can report both the old and
		// the new state.
		DiplomaticContractState lastState = diplomaticContract.State;
		((IDiplomaticContractManagement)diplomaticContract).SetDiplomaticState(destinationState);
		// Effects are applied on every call whose destination is Signed, after the state has been
		// set.
		if (destinationState == DiplomaticContractState.Signed)
		{
			foreach (DiplomaticTerm term in diplomaticContract.Terms)
			{
				((IDiplomaticTermManagement)term).ApplyEffects();
			}
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventDiplomaticContractStateChange(diplomaticContract, lastState));
		}
	}

	public void SetDiplomaticRelationStateBetweenEmpires(Empire empireA, Empire empireB, StaticString diplomaticRelationStateName)
	{
		// Both sides are set, so each empire's foreign affairs agency holds the same state toward
		// the other.
		empireA.GetAgency<DepartmentOfForeignAffairs>().SetDiplomaticRelationState(empireB, diplomaticRelationStateName, true);
		empireB.GetAgency<DepartmentOfForeignAffairs>().SetDiplomaticRelationState(empireA, diplomaticRelationStateName, true);
	}

	/// <summary>
	/// The contract that one empire negotiates or proposes to the other.
	/// </summary>
	public bool TryGetActiveDiplomaticContract(Empire empireWhichProposes, Empire empireWhichReceives, out DiplomaticContract diplomaticContract)
	{
		// The direction matters: a contract from A to B is not found when asked for B to A, and a
		// contract sent back to negotiation swaps its proposer. Only Negotiation and Proposed
		// states count, and the first match is returned.
		diplomaticContract = this.diplomaticContracts.Values.FirstOrDefault(contract => contract.EmpireWhichProposes == empireWhichProposes && contract.EmpireWhichReceives == empireWhichReceives && (contract.State == DiplomaticContractState.Negotiation || contract.State == DiplomaticContractState.Proposed));
		return diplomaticContract != null;
	}

	public bool TryGetValue(GameEntityGUID guid, out DiplomaticContract gameEntity)
	{
		return this.diplomaticContracts.TryGetValue(guid, out gameEntity);
	}

	public void Unregister(DiplomaticContract diplomaticContract)
	{
		this.Unregister(diplomaticContract.GUID);
	}

	public void Unregister(IGameEntity gameEntity)
	{
		this.Unregister(gameEntity.GUID);
	}

	public void Unregister(GameEntityGUID guid)
	{
		// An unknown GUID is ignored and raises no event.
		if (this.diplomaticContracts.Remove(guid))
		{
			this.OnDiplomaticContractRepositoryChange(DiplomaticContractRepositoryChangeAction.Remove, guid);
		}
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("AssemblyQualifiedName", this.GetType().AssemblyQualifiedName);
		writer.WriteStartElement("DiplomaticContracts");
		// ReadXml uses this Count to know how many contract elements follow.
		writer.WriteAttributeString("Count", this.diplomaticContracts.Count);
		foreach (DiplomaticContract contract in this.diplomaticContracts.Values)
		{
			// A foreach variable cannot be passed by ref, so it is copied to a local first.
			DiplomaticContract diplomaticContract = contract;
			writer.WriteElementSerializable(ref diplomaticContract);
		}
		writer.WriteEndElement();
	}

	protected override void Releasing()
	{
		base.Releasing();
		// Unlike Clear, this empties the dictionary without raising a repository change event.
		this.diplomaticContracts.Clear();
	}

	private void OnDiplomaticContractRepositoryChange(DiplomaticContractRepositoryChangeAction action, ulong guid)
	{
		// With no subscribers, the event is null and nothing is raised.
		if (this.DiplomaticContractRepositoryChange != null)
		{
			this.DiplomaticContractRepositoryChange(this, new DiplomaticContractRepositoryChangeEventArgs(action, guid));
		}
	}
}
