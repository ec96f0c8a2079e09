/*
 * A commander mission that finds its own army: while it has none it posts a RequestArmyMessage on
 * its player's blackboard with the army pattern it needs (CreateArmyPattern) and its commander's
 * recruiter level, and waits (Pending) until a recruiter marks the request ArmyAvailable with the
 * army's GUID. It then takes that army and computes its army mission. The request is withdrawn
 * when the mission is released.
 */
using Cyrotor;
using Cyrotor.Xml;

/// <summary>
/// Commander mission that asks the blackboard for the army it needs.
/// </summary>
public abstract class AICommanderMissionWithRequestArmy : AICommanderMission
{
	private ulong requestArmyMessageID;

	protected abstract ArmyPattern CreateArmyPattern();

	public override void ReadXml(XmlReader reader)
	{
		this.requestArmyMessageID = reader.GetAttribute<ulong>("RequestArmyMessageID");
		base.ReadXml(reader);
	}

	public override void WriteXml(XmlWriter writer)
	{
		writer.WriteAttributeString<ulong>("RequestArmyMessageID", this.requestArmyMessageID);
		base.WriteXml(writer);
	}

	public override void Release()
	{
		RequestArmyMessage message = this.GetRequestArmyMessage();
		if (message != null)
		{
			message.Canceled();
		}
		this.requestArmyMessageID = 0UL;
		base.Release();
	}

	/// <summary>
	/// Without an army, posts the request (once) and waits for it to be served.
	/// </summary>
	protected override void Initializing()
	{
		if (!this.TryGetArmyData() && this.GetRequestArmyMessage() == null)
		{
			RequestArmyMessage message = new RequestArmyMessage(base.Commander.Empire.Index, this.CreateArmyPattern(), base.Commander.GetRecruiterLevel(this));
			this.requestArmyMessageID = base.Commander.AIPlayer.Blackboard.AddMessage(message);
		}
		base.Initializing();
	}

	/// <summary>
	/// Takes the army once the request is served.
	/// </summary>
	protected override void Pending()
	{
		RequestArmyMessage message = this.GetRequestArmyMessage();
		if (message != null && message.ExecutionState == RequestUnitListMessage.RequestUnitListState.ArmyAvailable && message.ArmyGUID.IsValid)
		{
			base.SetArmy(message.ArmyGUID);
			message.Canceled();
			this.requestArmyMessageID = 0UL;
		}
		else if (message == null && !this.TryGetArmyData())
		{
			base.Completion = AICommanderMission.AICommanderMissionCompletion.Initializing;
			return;
		}
		base.Pending();
	}

	private RequestArmyMessage GetRequestArmyMessage()
	{
		if (this.requestArmyMessageID == 0UL || base.Commander == null || base.Commander.AIPlayer == null)
		{
			return null;
		}
		return base.Commander.AIPlayer.Blackboard.GetMessage(this.requestArmyMessageID) as RequestArmyMessage;
	}
}
