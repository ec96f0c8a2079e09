/*
 * Specializes the generic blackboard so that a successful cancel also marks the message's state as
 * canceled. A failed base cancel leaves the state untouched.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.AI;

public class Blackboard : Blackboard<BlackboardLayerID, BlackboardMessage>
{
	public override bool CancelMessage(BlackboardMessage message)
	{
		if (message == null)
		{
			throw new ArgumentNullException("message");
		}
		if (!base.CancelMessage(message))
		{
			return false;
		}
		message.State = BlackboardMessage.StateValue.Message_Canceled;
		return true;
	}
}
