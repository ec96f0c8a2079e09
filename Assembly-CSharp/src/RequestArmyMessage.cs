/*
 * Extends a unit-list request with an army GUID, set to zero by the parameterised constructor.
 * That GUID is written to and read from an XML attribute before the base class handles its own
 * data.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class RequestArmyMessage : RequestUnitListMessage
{
	// Constructors
	public RequestArmyMessage()
	{
	}

	public RequestArmyMessage(int empireTarget, ArmyPattern pattern, int recruiterLevel) : base(empireTarget, pattern, recruiterLevel)
	{
		this.ArmyGUID = GameEntityGUID.Zero;
	}

	public GameEntityGUID ArmyGUID { get; set; }

	// Methods

	public override void ReadXml(XmlReader reader) {
		// Read before calling base, in the same order WriteXml writes it, so the attribute is
		// taken before base content is consumed.
		this.ArmyGUID = new GameEntityGUID(reader.GetAttribute<ulong>("ArmyGUID"));
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer) {
		writer.WriteAttributeString<ulong>("ArmyGUID", (ulong)this.ArmyGUID);
		base.WriteXml(writer);
	}

	public override void Canceled()
	{
        base.Canceled();
	}
}
