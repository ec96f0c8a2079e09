/*
 * Message carrying diagnostics for one turn: the turn number, a dumping method and a checksum
 * string. Pack and Unpack must keep the same field order and widths, or every later field is
 * misread.
 */
using Cyrotor.Unity.Game;

public class GameClientDiagnosticsInfoMessage : GameClientMessage
{
	public GameClientDiagnosticsInfoMessage() : base(GameClientMessageID.GameDiagnosticsInfo)
	{
	}

	public GameClientDiagnosticsInfoMessage(int turn, DumpingMethod dumpingMethod, string checksum) : base(GameClientMessageID.GameDiagnosticsInfo)
	{
		this.Turn = turn;
		this.Checksum = checksum;
		this.DumpingMethod = dumpingMethod;
	}

	public int Turn { get; private set; }

	public DumpingMethod DumpingMethod { get; private set; }

	public string Checksum { get; private set; }

	protected override void Pack(global::Cyrotor.Unity.Messaging.BinaryWriter writer)
	{
		base.Pack(writer);
		// Turn travels as 16 bits, so only values from -32768 to 32767 come back unchanged; for
		// example, 40000 is read back as -25536.
		writer.Write((short)this.Turn);
		writer.Write((byte)this.DumpingMethod);
		writer.Write(this.Checksum);
	}

	protected override void Unpack(global::Cyrotor.Unity.Messaging.BinaryReader reader)
	{
		base.Unpack(reader);
		this.Turn = (int)reader.ReadInt16();
		this.DumpingMethod = (DumpingMethod)reader.ReadByte();
		this.Checksum = reader.ReadString();
	}
}
