/*
 * Empire-layer blackboard message asking for an army to break a siege on a city, with an optional
 * proposed army pattern. In XML, the CityGuid attribute comes before the base content, and the
 * pattern follows as an element only when it is non-null.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class RequestSiegeBreakerMessage : BlackboardMessage
{
	#region Constructors

	public RequestSiegeBreakerMessage()
		: base(BlackboardLayerID.Empire)
	{
	}
	
	public RequestSiegeBreakerMessage(GameEntityGUID cityGuid, ArmyPattern armyPattern)
		: base(BlackboardLayerID.Empire)
	{
		this.CityGuid = cityGuid;
		this.ArmyPatternProposal = armyPattern;
	}

	#endregion

	#region Properties
	public GameEntityGUID CityGuid
	{
		get; set;
	}
	
	public ArmyPattern ArmyPatternProposal
	{
		get; set;
	}

	#endregion

	#region Serialization

	public override void ReadXml(XmlReader reader)
	{
		this.CityGuid = (GameEntityGUID) reader.GetAttribute<ulong>("CityGuid");
		base.ReadXml(reader);
		// When no ArmyPattern element follows the base content, ArmyPatternProposal is left
		// unchanged, which after the default constructor means null.
		if (reader.IsStartElement("ArmyPattern")) {
			ArmyPattern armyPattern = new ArmyPattern();
			reader.ReadElementSerializable<ArmyPattern>(ref armyPattern);
			this.ArmyPatternProposal = armyPattern;
		}
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString("CityGuid", (ulong)this.CityGuid);
		base.WriteXml(writer);
		if (this.ArmyPatternProposal != null) {
			IXmlSerializable armyPattern = this.ArmyPatternProposal;
			writer.WriteElementSerializable<IXmlSerializable>(ref armyPattern);
		}
	}
	#endregion
}
