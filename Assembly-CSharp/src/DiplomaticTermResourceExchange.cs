/*
 * A diplomatic term that moves an amount of one named resource from the providing empire's
 * treasury to the receiving empire's.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using System;
using System.IO;

public class DiplomaticTermResourceExchange : DiplomaticTerm, IDiplomaticTermManagement
{
	#region Constructors

	public DiplomaticTermResourceExchange(DiplomaticTermResourceExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, StaticString resourceName, float amount = 0)
		: base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		// Null or empty names are rejected; the amount defaults to 0 and stays settable after
		// construction.
		if (StaticString.IsNullOrEmpty(resourceName))
			throw new ArgumentNullException("resourceName");

		this.ResourceName = resourceName;
		this.Amount = amount;
	}

	#endregion

	#region Interface Implementations

	void IDiplomaticTermManagement.ApplyEffects()
	{
		var definition = this.Definition as DiplomaticTermResourceExchangeDefinition;
		var providerDepartmentOfTheTreasury = this.EmpireWhichProvides.GetAgency<DepartmentOfTheTreasury>();
		var receiverDepartmentOfTheTreasury = this.EmpireWhichReceives.GetAgency<DepartmentOfTheTreasury>();

		// The provider is debited first with the negated amount, so 50 becomes -50; the receiver
		// is credited 50 only when that debit succeeds.
		if (providerDepartmentOfTheTreasury.TryTransferResources(this.EmpireWhichProvides, this.ResourceName, -this.Amount) == false)
			return;

		if (receiverDepartmentOfTheTreasury.TryTransferResources(this.EmpireWhichReceives, this.ResourceName, this.Amount) == false)
			return;
	}

	#endregion

	#region Properties

	public StaticString ResourceName { get; private set; }

	public float Amount { get; set; }

	#endregion

	#region Methods

	/// <summary>
	/// Equality compares the resource name only, so two exchanges of the same resource with
	/// different amounts are equal.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		var otherCode = other as DiplomaticTermResourceExchange;

		if (otherCode == null)
			return false;

		return otherCode.ResourceName == this.ResourceName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The name goes out as a string, then the amount as a four-byte float, the order Unpack
		// reads them in.
		writer.Write((string)this.ResourceName);
		writer.Write(this.Amount);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ResourceName = reader.ReadString();
		this.Amount = reader.ReadSingle();
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// The ResourceName element must come before Amount, matching the order WriteXml uses.
		this.ResourceName = reader.ReadElementString<string>("ResourceName");
		this.Amount = reader.ReadElementString<float>("Amount");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);

		writer.WriteElementString<string>("ResourceName", this.ResourceName);
		writer.WriteElementString<float>("Amount", this.Amount);
	}

	#endregion
}
