/*
 * Garrison request that adds a target city GUID to the unit list request. The CityGuid attribute
 * is written before the base content and read back in the same order, so both methods must keep
 * that order.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Unity.Xml;

public class RequestGarrisonMessage : RequestUnitListMessage
{

	#region Constructors
	public RequestGarrisonMessage():base()
	{}

	public RequestGarrisonMessage(int empireTarget, ArmyPattern pattern, int recruiterLevel, GameEntityGUID cityGuid) : base(empireTarget, pattern, recruiterLevel)
	{
		this.CityGuid = cityGuid;
	}
	#endregion

	#region Properties

	public GameEntityGUID CityGuid
	{
		get; set;
	}

	#endregion

	#region Serialization

	public override void ReadXml(XmlReader reader)
	{
		CityGuid = new GameEntityGUID(reader.GetAttribute<ulong>("CityGuid"));
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("CityGuid", (ulong)CityGuid);
		base.WriteXml(writer);
	}
	#endregion
}
