/*
 * Server message with the InitiateConnectionResponse ID and no payload beyond the base message.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;

public class GameServerInitiateConnectionResponseMessage : GameServerMessage
{
	public GameServerInitiateConnectionResponseMessage() : base(GameServerMessageID.InitiateConnectionResponse)
	{
	}
}
