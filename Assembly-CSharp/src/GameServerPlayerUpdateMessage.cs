/*
 * Server notice about one player, identified by Steam ID, carrying an action and an
 * assembly-qualified name string.
 */
using System;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;

public class GameServerPlayerUpdateMessage : GameServerMessage
{
	public GameServerPlayerUpdateMessage() : base(GameServerMessageID.PlayerUpdate)
	{
	}

	public GameServerPlayerUpdateMessage(SteamID steamIDUser, string assemblyQualifiedName, PlayerAction action = PlayerAction.StateUpdate) : base(GameServerMessageID.PlayerUpdate)
	{
		this.SteamIDUser = steamIDUser;
		this.Action = action;
		this.AssemblyQualifiedName = assemblyQualifiedName;
	}

	/// <summary>
	/// This overload stores an empty string in place of a name, so Pack always has a string to
	/// write.
	/// </summary>
	public GameServerPlayerUpdateMessage(SteamID steamIDUser, PlayerAction action) : base(GameServerMessageID.PlayerUpdate)
	{
		this.SteamIDUser = steamIDUser;
		this.Action = action;
		this.AssemblyQualifiedName = string.Empty;
	}

	public SteamID SteamIDUser { get; private set; }

	public PlayerAction Action { get; private set; }

	public string AssemblyQualifiedName { get; private set; }

	protected override void Pack(Cyrotor.Unity.Messaging.BinaryWriter writer)
	{
		base.Pack(writer);
		// The layout is the base fields, the Steam ID as a 64-bit value, the action as one byte
		// and the name string; Unpack must read them in this order.
		writer.Write((ulong)this.SteamIDUser);
		writer.Write((byte)this.Action);
		writer.Write(this.AssemblyQualifiedName);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.SteamIDUser = new SteamID(reader.ReadUInt64());
		this.Action = (PlayerAction)reader.ReadByte();
		this.AssemblyQualifiedName = reader.ReadString();
	}

	/// <summary>
	/// Backed by byte, so the one-byte cast in Pack loses nothing.
	/// </summary>
	public enum PlayerAction : byte
	{
		None,
		StateUpdate,
		Joined,
		Left
	}
}
