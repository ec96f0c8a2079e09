/*
 * A diplomatic term that gives the receiving empire a technology the providing empire has
 * researched. The technology is stored by name in binary and XML and is looked up again in the
 * ConstructibleElement database when read.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using System;
using System.IO;

public class DiplomaticTermTechnologyExchange : DiplomaticTerm, IDiplomaticTermManagement
{
	#region Constructors

	public DiplomaticTermTechnologyExchange(DiplomaticTermTechnologyExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, TechnologyDefinition technologyDefinition)
		: base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		// A null technology is rejected.
		if (technologyDefinition == null)
			throw new ArgumentNullException("technologyDefinition");

		this.TechnologyDefinition = technologyDefinition;
	}

	#endregion

	#region Interface Implementations

	void IDiplomaticTermManagement.ApplyEffects()
	{
		var definition = this.Definition as DiplomaticTermTechnologyExchangeDefinition;
		var providerScience = this.EmpireWhichProvides.GetAgency<DepartmentOfScience>();
		var receiverScience = this.EmpireWhichReceives.GetAgency<DepartmentOfScience>();

		if (this.TechnologyDefinition == null)
			return;

		// The receiver gets the technology unlocked only when the provider's state for it is
		// Researched; any other state leaves the term without effect.
		DepartmentOfScience.ConstructibleElement.State state = providerScience.GetTechnologyState(this.TechnologyDefinition);

		if (state != DepartmentOfScience.ConstructibleElement.State.Researched)
			return;

		receiverScience.UnlockTechnology(this.TechnologyDefinition);
	}

	#endregion

	#region Properties

	public TechnologyDefinition TechnologyDefinition { get; private set; }

	#endregion

	#region Methods

	public override bool Equals(DiplomaticTerm other)
	{
		var otherCode = other as DiplomaticTermTechnologyExchange;

		if (otherCode == null)
			return false;

		// Equality compares technology names only.
		return this.TechnologyDefinition.Name == otherCode.TechnologyDefinition.Name;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		// Only the name is written; Unpack resolves it back to a definition.
		writer.Write((string)this.TechnologyDefinition.Name);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		var technologyDefinitionName = reader.ReadString();
		var technologyDatabase = Databases.GetDatabase<ConstructibleElement>(false);
		ConstructibleElement constructibleElement;
		// If the name is absent from the database, the property keeps its previous value; if the
		// entry is not a TechnologyDefinition, the as cast sets it to null.
		if (technologyDatabase.TryGetValue(technologyDefinitionName, out constructibleElement) == false)
			return;

		this.TechnologyDefinition = constructibleElement as TechnologyDefinition;
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);

		// Uses the same lookup as Unpack, with the same outcomes for unknown names and other
		// element types.
		var technologyDefinitionName = reader.ReadElementString<string>("TechnologyDefinitionReference");
		var technologyDatabase = Databases.GetDatabase<ConstructibleElement>(false);
		ConstructibleElement constructibleElement;
		if (technologyDatabase.TryGetValue(technologyDefinitionName, out constructibleElement) == false)
			return;

		this.TechnologyDefinition = constructibleElement as TechnologyDefinition;
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);

		writer.WriteElementString<string>("TechnologyDefinitionReference", this.TechnologyDefinition.Name);
	}

	#endregion
}
