/*
 * A blackboard request, on the Empire layer, for a list of units: the empire they are for, the army
 * pattern they must fill, the recruiter level that ranks the request against the others, the state
 * of its execution (Pending until a recruiter serves it, Regrouping while the units gather,
 * ArmyAvailable once they stand as one army) and the position where they gather.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class RequestUnitListMessage : BlackboardMessage
{
	public RequestUnitListMessage() : base(BlackboardLayerID.Empire)
	{
		this.ExecutionState = RequestUnitListMessage.RequestUnitListState.Pending;
		this.FinalPosition = WorldPosition.Invalid;
	}

	public RequestUnitListMessage(int empireTarget, ArmyPattern pattern, int recruiterLevel) : this()
	{
		this.EmpireTarget = empireTarget;
		this.ArmyPattern = pattern;
		this.RecruiterLevel = recruiterLevel;
	}

	public int EmpireTarget { get; set; }

	public ArmyPattern ArmyPattern { get; set; }

	public int RecruiterLevel { get; set; }

	public RequestUnitListMessage.RequestUnitListState ExecutionState { get; set; }

	public WorldPosition FinalPosition { get; set; }

	/// <summary>
	/// The request is withdrawn: it leaves the board at the next update and no longer asks for units.
	/// </summary>
	public virtual void Canceled()
	{
		base.State = BlackboardMessage.StateValue.Message_Canceled;
		base.TimeOut = 0;
	}

	public override bool Release()
	{
		this.ArmyPattern = null;
		return base.Release();
	}

	public override void ReadXml(XmlReader reader)
	{
		this.EmpireTarget = reader.GetAttribute<int>("EmpireTarget");
		this.RecruiterLevel = reader.GetAttribute<int>("RecruiterLevel");
		this.ExecutionState = (RequestUnitListMessage.RequestUnitListState)reader.GetAttribute<int>("ExecutionState");
		base.ReadXml(reader);
		this.FinalPosition = reader.ReadElementSerializable<WorldPosition>("FinalPosition");
		this.ArmyPattern = reader.ReadElementSerializable<ArmyPattern>("ArmyPattern");
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<int>("EmpireTarget", this.EmpireTarget);
		writer.WriteAttributeString<int>("RecruiterLevel", this.RecruiterLevel);
		writer.WriteAttributeString<int>("ExecutionState", (int)this.ExecutionState);
		base.WriteXml(writer);
		IXmlSerializable finalPosition = this.FinalPosition;
		writer.WriteElementSerializable<IXmlSerializable>("FinalPosition", ref finalPosition);
		IXmlSerializable armyPattern = this.ArmyPattern;
		writer.WriteElementSerializable<IXmlSerializable>("ArmyPattern", ref armyPattern);
	}

	public enum RequestUnitListState
	{
		Pending,
		RegroupingPending,
		Regrouping,
		ArmyAvailable
	}
}
