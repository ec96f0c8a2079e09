using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

/// <summary>
/// A contract between two empires: the terms that the proposing empire puts to the receiving one, negotiated, then
/// proposed, and signed or refused. A contract sent back to negotiation by its receiver is proposed by it next.
/// </summary>
public class DiplomaticContract : IGameEntity, IDiplomaticContractManagement
{
	private readonly List<DiplomaticTerm> terms = new List<DiplomaticTerm>();

	public DiplomaticContract(GameEntityGUID guid, Empire empireWhichInitiated, Empire empireWhichReceives)
	{
		this.GUID = guid;
		this.EmpireWhichInitiated = empireWhichInitiated;
		this.EmpireWhichProposes = empireWhichInitiated;
		this.EmpireWhichReceives = empireWhichReceives;
		this.State = DiplomaticContractState.Negotiation;
		this.Terms = this.terms.AsReadOnly();
	}

	public Empire EmpireWhichInitiated { get; private set; }

	public Empire EmpireWhichProposes { get; private set; }

	public Empire EmpireWhichReceives { get; private set; }

	public GameEntityGUID GUID { get; private set; }

	public DiplomaticContractState State { get; private set; }

	public ReadOnlyCollection<DiplomaticTerm> Terms { get; private set; }

	public void ApplyDiplomaticTermChange(DiplomaticTermChange diplomaticTermChange)
	{
		if (diplomaticTermChange == null)
		{
			throw new ArgumentNullException("diplomaticTermChange");
		}
		switch (diplomaticTermChange.Action)
		{
		case CollectionChangeAction.Add:
			this.terms.Add(diplomaticTermChange.Term);
			break;
		case CollectionChangeAction.Remove:
			this.terms.RemoveAt(diplomaticTermChange.Index);
			break;
		case CollectionChangeAction.Refresh:
			this.terms[diplomaticTermChange.Index] = diplomaticTermChange.Term;
			break;
		}
		for (int index = 0; index < this.terms.Count; index++)
		{
			this.terms[index].Index = index;
		}
	}

	public void SetDiplomaticState(DiplomaticContractState destinationState)
	{
		if (this.State == DiplomaticContractState.Proposed && destinationState == DiplomaticContractState.Negotiation)
		{
			Empire empire = this.EmpireWhichProposes;
			this.EmpireWhichProposes = this.EmpireWhichReceives;
			this.EmpireWhichReceives = empire;
		}
		this.State = destinationState;
	}
}
