/*
 * Message carrying a type's assembly-qualified name as a string. The name is built from a Type or
 * read back in Unpack, and is written after the base fields in the same order it is read.
 */
#region Using Directives
using Cyrotor.Unity.Messaging;
using System;
#endregion

public class GameServerPostStateChangeMessage : GameServerMessage {
    public GameServerPostStateChangeMessage()
        : base(GameServerMessageID.PostStateChange) {
    }
    public GameServerPostStateChangeMessage(Type type)
        : base(GameServerMessageID.PostStateChange) {
        this.AssemblyQualifiedName = type.AssemblyQualifiedName;
    }

    public string AssemblyQualifiedName { get; private set; }

    protected override void Pack(BinaryWriter writer) {
        base.Pack(writer);
        writer.Write(this.AssemblyQualifiedName);
    }

    protected override void Unpack(BinaryReader reader) {
        base.Unpack(reader);
        this.AssemblyQualifiedName = reader.ReadString();
    }
}
