using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

/// <summary>
/// A contract between two empires: the terms that the proposing empire puts to the receiving one, negotiated, then
/// proposed, and signed or refused. A contract sent back to negotiation by its receiver is proposed by it next.
/// It is saved with ReadXml/WriteXml, each term under its class.
/// </summary>
public class DiplomaticContract : IGameEntity, IDiplomaticContractManagement, IXmlSerializable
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

	/// <summary>
	/// The contract that ReadXml fills from a save.
	/// </summary>
	private DiplomaticContract()
	{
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

	/// <summary>
	/// Reads the GUID, the three empires (by index) and the state, then each term as the class it was written under.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		Empire[] empires = ((Game)Services.GetService<IGameService>().Game).Empires;
		this.GUID = reader.GetAttribute<ulong>("GUID");
		this.EmpireWhichInitiated = empires[reader.GetAttribute<int>("EmpireWhichInitiatedIndex")];
		this.EmpireWhichProposes = empires[reader.GetAttribute<int>("EmpireWhichProposesIndex")];
		this.EmpireWhichReceives = empires[reader.GetAttribute<int>("EmpireWhichReceivesIndex")];
		this.State = reader.GetAttribute<DiplomaticContractState>("State");
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement();
		for (int index = 0; index < count; index++)
		{
			DiplomaticTerm term = (DiplomaticTerm)FormatterServices.GetUninitializedObject(Type.GetType(reader.Reader.Name, true));
			reader.ReadElementSerializable(ref term);
			this.terms.Add(term);
		}
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("GUID", this.GUID);
		writer.WriteAttributeString("EmpireWhichInitiatedIndex", this.EmpireWhichInitiated.Index);
		writer.WriteAttributeString("EmpireWhichProposesIndex", this.EmpireWhichProposes.Index);
		writer.WriteAttributeString("EmpireWhichReceivesIndex", this.EmpireWhichReceives.Index);
		writer.WriteAttributeString("State", this.State);
		writer.WriteAttributeString("Count", this.terms.Count);
		foreach (DiplomaticTerm term in this.terms)
		{
			DiplomaticTerm serializable = term;
			writer.WriteElementSerializable(ref serializable);
		}
	}
}
