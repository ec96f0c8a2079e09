/*
 * Server request for a diagnostics dump, naming a turn and a tag.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

public class GameServerDownloadDumpRequestMessage : GameServerMessage
{
	public GameServerDownloadDumpRequestMessage() : base(GameServerMessageID.DownloadDumpRequest)
	{
	}

	public GameServerDownloadDumpRequestMessage(int turn, string tag) : base(GameServerMessageID.DownloadDumpRequest)
	{
		this.Turn = turn;
		this.Tag = tag;
	}

	public int Turn { get; private set; }

	public string Tag { get; private set; }
	
	protected override void Pack(Cyrotor.Unity.Messaging.BinaryWriter writer)
	{
		base.Pack(writer);
		// Turn travels as a 16-bit short, so values outside -32768 to 32767 wrap: 40000 is read
		// back as -25536.
		writer.Write((short)this.Turn);
		writer.Write(this.Tag);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Fields are read in the same order that Pack writes them.
		this.Turn = (int)reader.ReadInt16();
		this.Tag = reader.ReadString();
	}
}
