/*
 * Carries a whole save file as raw bytes. The constructor loads the bytes from the descriptor's
 * source file. Pack writes a length prefix and then the bytes, and Unpack reads the length and
 * that many bytes back.
 */
#region Using Directives
using Cyrotor.Unity.Messaging;
using System;
#endregion

public class GameServerDownloadGameResponseMessage : GameServerMessage {
    public GameServerDownloadGameResponseMessage()
        : base(GameServerMessageID.DownloadGameResponse) {
    }
    public GameServerDownloadGameResponseMessage(GameSaveDescriptor gameSaveDescriptor)
        : base(GameServerMessageID.DownloadGameResponse) {
        if (gameSaveDescriptor == null)
            throw new ArgumentNullException("gameSaveDescriptor");

        if (string.IsNullOrEmpty(gameSaveDescriptor.SourceFileName))
            throw new InvalidOperationException("Game save descriptor source file name is either null or empty.");

        // Any file read error, such as a missing file, reaches the caller unchanged.
        try {
            this.Binary = System.IO.File.ReadAllBytes(gameSaveDescriptor.SourceFileName);
        } catch {
            throw;
        }
    }

    public byte[] Binary { get; set; }

    protected override void Pack(BinaryWriter writer) {
        base.Pack(writer);
        // A null array is written as length zero. Unpack turns zero or a negative length back into
        // null, so an empty array also arrives as null.
        if (this.Binary != null) {
            writer.Write(this.Binary.Length);
            ((System.IO.BinaryWriter)writer).Write(this.Binary);
        } else
            writer.Write(0);
    }

    protected override void Unpack(BinaryReader reader) {
        base.Unpack(reader);
        var length = reader.ReadInt32();
        if (length > 0) {
            this.Binary = ((System.IO.BinaryReader)reader).ReadBytes(length);
        } else
            this.Binary = null;
    }
}
