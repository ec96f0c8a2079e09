/*
 * Server message with the LeaveGame ID and no extra fields.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;

public class GameServerLeaveMessage : GameServerMessage
{
	public GameServerLeaveMessage() : base(GameServerMessageID.LeaveGame)
	{
	}
}
