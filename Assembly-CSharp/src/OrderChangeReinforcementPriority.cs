/*
 * Carries a player's choice of a unit body to prioritise for reinforcements in a battle encounter
 * to the game server. The constructor checks both GUIDs and records only the body's name. Pack and
 * Unpack move the encounter GUID, the contender GUID and the body name, in that order, after the
 * base order data.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeReinforcementPriority : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderChangeReinforcementPriority";

	[Order.Flow(Order.Control.Editable)]
	public GameEntityGUID ContenderGUID
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Editable)]
	public GameEntityGUID EncounterGUID
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Editable)]
	public StaticString PriorityBodyName
	{
		get;
		private set;
	}

	public override StaticString Path
	{
		get { return AuthenticationPath; }
	}

	public OrderChangeReinforcementPriority(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, UnitBodyDefinition priorityBody)
	{
		if (!encounterGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
		}

		if (!contenderGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "contenderGuid");
		}

		this.ContenderGUID = contenderGuid;
		this.EncounterGUID = encounterGuid;
		// A null body is allowed and is sent as an empty name.
		this.PriorityBodyName = priorityBody != null ? priorityBody.Name : StaticString.Empty;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}

		writer.Write(this.EncounterGUID);
		writer.Write(this.ContenderGUID);
		writer.Write(this.PriorityBodyName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}

		// The GUIDs are read back as 8-byte unsigned integers, in the same order Pack writes them.
		this.EncounterGUID = reader.ReadUInt64();
		this.ContenderGUID = reader.ReadUInt64();
		this.PriorityBodyName = reader.ReadString();
	}

	public override string ToString()
	{
		// X8 formats the encounter GUID in hexadecimal, padded to at least eight digits.
		return base.ToString() + string.Format(", encounter guid: {0:X8} Set unit body {1} as priority body.", this.EncounterGUID, this.PriorityBodyName);
	}
}
