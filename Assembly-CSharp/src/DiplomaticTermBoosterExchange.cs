/*
 * A diplomatic term that hands a set of boosters, identified by GUID, from the providing empire's
 * vault to the receiving empire. The definition name and GUID list are saved in binary by Pack and
 * Unpack and in XML by WriteXml and ReadXml, each pair using the same field order.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using System.Collections.Generic;
using System.IO;

public class DiplomaticTermBoosterExchange : DiplomaticTerm, IDiplomaticTermManagement
{
	#region Constructors

	public DiplomaticTermBoosterExchange(DiplomaticTermBoosterExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, GameEntityGUID[] boosterGUIDs, string boosterDefinitionName)
		: base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.BoosterDefinitionName = boosterDefinitionName;

		// A null list becomes an empty array; a given list is copied, so later edits to the
		// caller's array do not reach the term.
		if (boosterGUIDs == null)
			this.BoosterGUID = new GameEntityGUID[0];
		else
		{
			this.BoosterGUID = new GameEntityGUID[boosterGUIDs.Length];
			for (int i = 0; i < this.BoosterGUID.Length; i++)
				this.BoosterGUID[i] = boosterGUIDs[i];
		}
	}

	#endregion

	#region Interface Implementations

	void IDiplomaticTermManagement.ApplyEffects()
	{
		var definition = this.Definition as DiplomaticTermBoosterExchangeDefinition;
		var providerDepartmentOfEducation = EmpireWhichProvides.GetAgency<DepartmentOfEducation>();

		// Each booster GUID is passed, one by one, to the provider's education department to
		// change its owner to the receiver.
		for (int i = 0; i < this.BoosterGUID.Length; i++)
			providerDepartmentOfEducation.SwapVaultItemOwner(this.BoosterGUID[i], this.EmpireWhichReceives);
	}

	#endregion

	#region Properties

	public GameEntityGUID[] BoosterGUID { get; private set; }

	public string BoosterDefinitionName { get; private set; }

	#endregion

	#region Methods

	/// <summary>
	/// Two booster exchanges count as equal when their definition names match, whatever their GUID
	/// lists hold.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		var otherCode = other as DiplomaticTermBoosterExchange;

		if (otherCode == null)
			return false;

		return this.BoosterDefinitionName == otherCode.BoosterDefinitionName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.BoosterDefinitionName);
		// The count is written before the GUIDs so Unpack knows how many ulongs to read; for
		// example, two boosters give a uint 2 followed by two ulongs.
		writer.Write((uint)this.BoosterGUID.Length);
		for (int i = 0; i < this.BoosterGUID.Length; i++)
			writer.Write((ulong)this.BoosterGUID[i]);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.BoosterDefinitionName = reader.ReadString();

		uint length = reader.ReadUInt32();
		List<GameEntityGUID> boosterGUIDs = new List<GameEntityGUID>();
		for (uint i = 0; i < length; i++)
			boosterGUIDs.Add((GameEntityGUID)reader.ReadUInt64());

		this.BoosterGUID = boosterGUIDs.ToArray();
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		this.BoosterDefinitionName = reader.ReadElementString<string>("BoosterDefinitionName");

		// The count must be read while the reader is still on the BoosterGUIDs start element,
		// since it is an attribute of that element.
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("BoosterGUIDs");

		List<GameEntityGUID> boosterGUIDs = new List<GameEntityGUID>();
		for (int i = 0; i < count; i++)
			boosterGUIDs.Add((GameEntityGUID)reader.ReadElementString<ulong>("BoosterGUID"));

		this.BoosterGUID = boosterGUIDs.ToArray();

		reader.ReadEndElement("BoosterGUIDs");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);

		writer.WriteElementString<string>("BoosterDefinitionName", this.BoosterDefinitionName);
		writer.WriteStartElement("BoosterGUIDs");
		// A null array is written as Count 0 with no children.
		int count = this.BoosterGUID != null ? this.BoosterGUID.Length : 0;
		writer.WriteAttributeString<int>("Count", count);
		for (int i = 0; i < count; i++)
			writer.WriteElementString<ulong>("BoosterGUID", (ulong)this.BoosterGUID[i]);

		writer.WriteEndElement();
	}

	#endregion
}
