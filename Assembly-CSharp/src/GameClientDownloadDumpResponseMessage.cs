/*
 * Response message carrying a dump file: its name, its uncompressed size and the payload bytes.
 * The payload length is sent ahead of the bytes so that Unpack knows how many bytes to read.
 */
using System;

public class GameClientDownloadDumpResponseMessage : GameClientMessage
{
	public GameClientDownloadDumpResponseMessage() : base(GameClientMessageID.DumpDownloadResponse)
	{
	}

	public GameClientDownloadDumpResponseMessage(string filename, long uncompressedLength, byte[] buffer) : base(GameClientMessageID.DumpDownloadResponse)
	{
		this.Filename = filename;
		this.UncompressedLength = uncompressedLength;
		// Length is derived from the buffer, so buffer must not be null.
		this.Length = buffer.Length;
		this.Buffer = buffer;
	}

	public string Filename { get; private set; }

	public byte[] Buffer { get; private set; }

	public long UncompressedLength { get; private set; }

	private int Length { get; set; }

	protected override void Pack(global::Cyrotor.Unity.Messaging.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Filename);
		writer.Write(this.UncompressedLength);
		// Written between the size and the payload; Unpack reads it back as a 32-bit count before
		// calling ReadBytes.
		writer.Write(this.Length);
		writer.Write(this.Buffer);
	}

	protected override void Unpack(global::Cyrotor.Unity.Messaging.BinaryReader reader)
	{
		base.Unpack(reader);
		this.Filename = reader.ReadString();
		this.UncompressedLength = reader.ReadInt64();
		this.Length = reader.ReadInt32();
		this.Buffer = reader.ReadBytes(this.Length);
	}
}
