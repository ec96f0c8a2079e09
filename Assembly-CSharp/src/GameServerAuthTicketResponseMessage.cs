/*
 * Server reply to an authentication ticket, carrying one EAuthSessionResponse.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;

public class GameServerAuthTicketResponseMessage : GameServerMessage
{
	public GameServerAuthTicketResponseMessage() : base(GameServerMessageID.AuthTicketResponse)
	{
	}

	public GameServerAuthTicketResponseMessage(EAuthSessionResponse response) : base(GameServerMessageID.AuthTicketResponse)
	{
		this.Response = response;
	}

	public EAuthSessionResponse Response { get; set; }

	/// <summary>
	/// The response is written as a 32-bit int after the base fields, and Unpack reads it back in
	/// the same order, so the two must change together.
	/// </summary>
	protected override void Pack(Cyrotor.Unity.Messaging.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((int)this.Response);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Response = (EAuthSessionResponse)reader.ReadInt32();
	}
}
