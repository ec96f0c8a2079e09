/*
 * A diplomatic term that transfers one city, identified by its GUID, from the providing empire to
 * the receiving empire, with the GUID saved as a ulong in both binary and XML form.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using System.IO;

public class DiplomaticTermCityExchange : DiplomaticTerm, IDiplomaticTermManagement
{
	#region Constructors

	public DiplomaticTermCityExchange(DiplomaticTermCityExchangeDefinition definition, Empire empireWhichProposes, Empire empireWhichProvides, Empire empireWhichReceives, GameEntityGUID cityGUID)
		: base(definition, empireWhichProposes, empireWhichProvides, empireWhichReceives)
	{
		this.CityGUID = cityGUID;
	}

	#endregion

	#region Interface Implementations

	void IDiplomaticTermManagement.ApplyEffects()
	{
		var definition = this.Definition as DiplomaticTermCityExchangeDefinition;
		var providerDepartmentOfTheInterior = this.EmpireWhichProvides.GetAgency<DepartmentOfTheInterior>();
		var receiverDepartmentOfTheInterior = this.EmpireWhichReceives.GetAgency<DepartmentOfTheInterior>();
		City city = null;
		// Linear search of the provider's current cities; if none has the GUID, for instance
		// because the provider no longer owns it, the term does nothing.
		for (int i = 0; i < providerDepartmentOfTheInterior.Cities.Count; i++)
		{
			City c = providerDepartmentOfTheInterior.Cities[i];
			if (c.GUID == this.CityGUID)
			{
				city = c;
				break;
			}
		}

		if (city == null)
			return;

		// Transfer the ownership of the city.
		providerDepartmentOfTheInterior.SwapCityOwner(city, this.EmpireWhichReceives);
	}

	#endregion

	#region Properties

	public GameEntityGUID CityGUID { get; private set; }

	#endregion

	#region Methods

	/// <summary>
	/// Two city exchanges are equal when they name the same city GUID.
	/// </summary>
	public override bool Equals(DiplomaticTerm other)
	{
		var otherCode = other as DiplomaticTermCityExchange;

		if (otherCode == null)
			return false;

		return this.CityGUID == otherCode.CityGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Must stay in step with Unpack, which reads one ulong after the base data.
		writer.Write((ulong)this.CityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.CityGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		// The GUID is a child element named CityGUID that follows the base term's XML.
		this.CityGUID = (GameEntityGUID)reader.ReadElementString<ulong>("CityGUID");
	}

	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);

		writer.WriteElementString<ulong>("CityGUID", (ulong)this.CityGUID);
	}

	#endregion
}
