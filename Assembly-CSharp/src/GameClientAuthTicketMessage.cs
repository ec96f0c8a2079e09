/// <summary>
/// Network message carrying an authentication ticket. Pack writes Length as an unsigned 32-bit
/// count, followed by only the first Length bytes of Ticket, so Ticket may be a larger buffer.
/// Unpack reads the count back and yields an empty array when the count is zero.
/// </summary>
public class GameClientAuthTicketMessage : GameClientMessage
{
	public GameClientAuthTicketMessage() : base(GameClientMessageID.AuthTicket)
	{
	}

	public GameClientAuthTicketMessage(byte[] ticket, uint length) : base(GameClientMessageID.AuthTicket)
	{
		this.Ticket = ticket;
		this.Length = length;
	}

	public byte[] Ticket { get; set; }

	public uint Length { get; set; }

	protected override void Pack(global::Cyrotor.Unity.Messaging.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Length);
		writer.Write(this.Ticket, 0, (int)this.Length);
	}

	protected override void Unpack(global::Cyrotor.Unity.Messaging.BinaryReader reader)
	{
		base.Unpack(reader);
		this.Length = reader.ReadUInt32();
		this.Ticket = ((this.Length > 0u) ? reader.ReadBytes((int)this.Length) : new byte[0]);
	}
}
