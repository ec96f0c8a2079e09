/*
 * Message carrying a type's assembly-qualified name as a string. The name is taken from a Type at
 * construction, written after the base fields and read back in the same order.
 */
#region Using Directives
using Cyrotor.Unity.Messaging;
using System;
#endregion

public class GameClientStateMessage : GameClientMessage {
    public GameClientStateMessage()
        : base(GameClientMessageID.State) {
    }
    public GameClientStateMessage(Type type)
        : base(GameClientMessageID.State) {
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
