/*
 * Base for client messages; narrows the GameClientMessageID to a short message ID.
 */
using Cyrotor.Unity.Messaging;

public abstract class GameClientMessage : Message
{
	public GameClientMessage(GameClientMessageID id) : base((short)id)
	{
	}
}
