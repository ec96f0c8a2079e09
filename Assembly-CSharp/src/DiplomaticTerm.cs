/*
 * Models one term of a diplomatic deal between a proposing, a providing and a receiving empire.
 * When applied, it pushes its definition's relation-ability changes and score modifier into the
 * empires' foreign-affairs agencies. It also round-trips itself through a binary form and an XML
 * form. Both forms store the definition by name and the empires by their index in the game's
 * empire array, and rebuild those references through the definition database and the running game
 * service.
 */
using Cyrotor;
using Cyrotor.Xml;
using System;
using System.IO;
using System.Net;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Framework;


public class DiplomaticTerm : IXmlSerializable, IDiplomaticTermManagement, IEquatable<DiplomaticTerm>
{
	public enum PropositionMethod
	{
		Declaration,
		Negotiation
	}

	public DiplomaticTermDefinition Definition
	{
		get;
		private set;
	}

	public Empire EmpireWhichProposes
	{
		get;
		private set;
	}

	public Empire EmpireWhichProvides
	{
		get;
		private set;
	}

	public Empire EmpireWhichReceives
	{
		get;
		private set;
	}

	public int Index
	{
		get;
		set;
	}

	public DiplomaticTerm(DiplomaticTermDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives)
	{
		// Index starts at -1 and keeps that value until a caller assigns one through the public
		// setter.
		this.Index = -1;
		this.Definition = definition;
		this.EmpireWhichProposes = empireWhichProposes;
		this.EmpireWhichProvides = empireWhichProvides;
		this.EmpireWhichReceives = empireWhichReceives;
	}

	/// <summary>
	/// Ability changes go to the receiver's agency, keyed by the provider. The score modifier goes
	/// to the provider's agency, keyed by the receiver. When the definition is symmetric, each one
	/// is also applied in the opposite direction.
	/// </summary>
	void IDiplomaticTermManagement.ApplyEffects()
	{
		IForeignAffairsManagment providerForeignAffairs = this.EmpireWhichProvides.GetAgency<DepartmentOfForeignAffairs>();
		IForeignAffairsManagment receiverForeignAffairs = this.EmpireWhichReceives.GetAgency<DepartmentOfForeignAffairs>();
		// A definition without ability changes skips straight to the score modifier.
		if (this.Definition.DiplomaticAbilityChanges != null)
		{
			for (int i = 0; i < this.Definition.DiplomaticAbilityChanges.Length; i++)
			{
				DiplomaticAbilityChange change = this.Definition.DiplomaticAbilityChanges[i];
				receiverForeignAffairs.ApplyDiplomaticRelationAbilityChange(this.EmpireWhichProvides, change);
				if (this.Definition.Symetric)
				{
					providerForeignAffairs.ApplyDiplomaticRelationAbilityChange(this.EmpireWhichReceives, change);
				}
			}
		}
		StaticString diplomaticRelationScoreModifierReference = this.Definition.DiplomaticRelationScoreModifierReference;
		// A null or empty modifier reference means no score modifier is added.
		if (!StaticString.IsNullOrEmpty(diplomaticRelationScoreModifierReference))
		{
			providerForeignAffairs.AddDiplomaticRelationScoreModifier(this.EmpireWhichReceives, diplomaticRelationScoreModifierReference);
			if (this.Definition.Symetric)
			{
				receiverForeignAffairs.AddDiplomaticRelationScoreModifier(this.EmpireWhichProvides, diplomaticRelationScoreModifierReference);
			}
		}
	}

	/// <summary>
	/// Layout: the definition name as a length-prefixed string, then four 32-bit ints in network
	/// (big-endian) byte order: proposer, provider and receiver empire indices, then Index. Unpack
	/// reads them back in exactly this order.
	/// </summary>
	public virtual void Pack(BinaryWriter writer)
	{
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}
		writer.Write(this.Definition.Name.ToString());
		writer.Write(IPAddress.HostToNetworkOrder(this.EmpireWhichProposes.Index));
		writer.Write(IPAddress.HostToNetworkOrder(this.EmpireWhichProvides.Index));
		writer.Write(IPAddress.HostToNetworkOrder(this.EmpireWhichReceives.Index));
		writer.Write(IPAddress.HostToNetworkOrder(this.Index));
	}

	public virtual void Unpack(BinaryReader reader)
	{
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}
		StaticString name = reader.ReadString();
		DepartmentOfForeignAffairs.ConstructibleElement constructibleElement;
		// If the name is unknown or names a different kind of element, the as-cast leaves
		// Definition null.
		Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>(false).TryGetValue(name, out constructibleElement);
		this.Definition = (constructibleElement as DiplomaticTermDefinition);
		int proposerIndex = IPAddress.NetworkToHostOrder(reader.ReadInt32());
		int providerIndex = IPAddress.NetworkToHostOrder(reader.ReadInt32());
		int receiverIndex = IPAddress.NetworkToHostOrder(reader.ReadInt32());
		// Empire indices are resolved against the live game, so this needs the game service and
		// its game to exist already.
		Game game = Services.GetService<Cyrotor.Unity.Game.IGameService>().Game as Game;
		Empire[] empires = game.Empires;
		this.EmpireWhichProposes = DiplomaticTerm.GetEmpireAt(empires, proposerIndex);
		this.EmpireWhichProvides = DiplomaticTerm.GetEmpireAt(empires, providerIndex);
		this.EmpireWhichReceives = DiplomaticTerm.GetEmpireAt(empires, receiverIndex);
		// Index is read last, matching its position in Pack.
		this.Index = IPAddress.NetworkToHostOrder(reader.ReadInt32());
	}

	/// <summary>
	/// The element order here, Index first and then DefinitionReference and the three empire
	/// indices, must match WriteXml. It differs from the binary layout, where Index comes last.
	/// </summary>
	public virtual void ReadXml(XmlReader reader)
	{
		reader.ReadStartElement();
		this.Index = reader.ReadElementString<int>("Index");
		StaticString name = reader.ReadElementString<string>("DefinitionReference");
		DepartmentOfForeignAffairs.ConstructibleElement constructibleElement;
		Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>(false).TryGetValue(name, out constructibleElement);
		this.Definition = (constructibleElement as DiplomaticTermDefinition);
		Game game = Services.GetService<Cyrotor.Unity.Game.IGameService>().Game as Game;
		Empire[] empires = game.Empires;
		int proposerIndex = reader.ReadElementString<int>("EmpireWhichProposesIndex");
		int providerIndex = reader.ReadElementString<int>("EmpireWhichProvidesIndex");
		int receiverIndex = reader.ReadElementString<int>("EmpireWhichReceivesIndex");
		this.EmpireWhichProposes = DiplomaticTerm.GetEmpireAt(empires, proposerIndex);
		this.EmpireWhichProvides = DiplomaticTerm.GetEmpireAt(empires, providerIndex);
		this.EmpireWhichReceives = DiplomaticTerm.GetEmpireAt(empires, receiverIndex);
	}

	/// <summary>
	/// Throws rather than returning null for an index outside the array. For example, index 4 with
	/// four empires (valid 0 to 3) throws ArgumentOutOfRangeException.
	/// </summary>
	private static Empire GetEmpireAt(Empire[] empires, int index)
	{
		if (index < 0 || index >= empires.Length)
		{
			throw new ArgumentOutOfRangeException("index");
		}
		return empires[index];
	}

	public virtual void WriteXml(XmlWriter writer)
	{
		writer.WriteElementString<int>("Index", this.Index);
		writer.WriteElementString<string>("DefinitionReference", this.Definition.Name.ToString());
		writer.WriteElementString<int>("EmpireWhichProposesIndex", this.EmpireWhichProposes.Index);
		writer.WriteElementString<int>("EmpireWhichProvidesIndex", this.EmpireWhichProvides.Index);
		writer.WriteElementString<int>("EmpireWhichReceivesIndex", this.EmpireWhichReceives.Index);
	}

	/// <summary>
	/// Equality compares only the definition name and the provider's index. Two terms with the same
	/// definition and provider but different proposers or receivers count as equal.
	/// </summary>
	public virtual bool Equals(DiplomaticTerm other)
	{
		return other != null && this.Definition.Name == other.Definition.Name && this.EmpireWhichProvides.Index == other.EmpireWhichProvides.Index;
	}
}
