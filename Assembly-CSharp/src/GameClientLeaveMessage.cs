/*
 * Client message with the LeaveGame ID and no extra fields.
 */
using Cyrotor.Unity.Messaging;

public class GameClientLeaveMessage : GameClientMessage
{
	public GameClientLeaveMessage() : base(GameClientMessageID.LeaveGame)
	{
	}
}
