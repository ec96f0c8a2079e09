/*
 * Starts an encounter between an attacker and a defender and carries the Instant and Simulated
 * flags. The constructor stores exactly two contenders, attacker first, but the wire form holds
 * any count. Pack writes the GUID, the array length as an int, each contender GUID, and then the
 * two flags. Unpack reads the same sequence and checks the count before it allocates.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderBeginEncounter : Order
{
	public OrderBeginEncounter(GameEntityGUID encounterGuid, GameEntityGUID attackerGUID, GameEntityGUID defenderGUID, bool instant, bool simulated = false)
	{
		this.EncounterGUID = encounterGuid;
		this.ContenderGUIDs = new GameEntityGUID[] { attackerGUID, defenderGUID };
		this.Instant = instant;
		this.Simulated = simulated;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderBeginEncounter");

	[Order.Flow(Order.Control.NeedResource)]
	public GameEntityGUID[] ContenderGUIDs { get; set; }

	[Order.Flow(Order.Control.NeedResource)]
	public GameEntityGUID EncounterGUID { get; set; }

	[Order.Flow(Order.Control.NeedResource)]
	public bool Instant { get; set; }
	
	[Order.Flow(Order.Control.NeedResource)]
	public bool Simulated { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderBeginEncounter.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((ulong)this.EncounterGUID);
		// The length prefix lets Unpack size the array, and ContenderGUIDs must not be null at
		// this point.
		writer.Write(this.ContenderGUIDs.Length);

		for (int i = 0; i < this.ContenderGUIDs.Length; i++)
		{
			writer.Write((ulong)this.ContenderGUIDs[i]);
		}

		// Simulated is written before Instant, the reverse of the constructor's order, and Unpack
		// follows the written order.
		writer.Write(this.Simulated);
		writer.Write(this.Instant);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();

		int numContenders = reader.ReadInt32();
		if (numContenders < 0)
		{
			throw new InvalidDataException("The number of contenders is not valid.");
		}

		// On a seekable stream the count is checked against the bytes left, at eight bytes per
		// GUID. The long cast keeps the product from overflowing int: for example, 300,000,000
		// contenders would need 2,400,000,000 bytes.
		if (reader.BaseStream.CanSeek && (long)numContenders * sizeof(ulong) > reader.BaseStream.Length - reader.BaseStream.Position)
		{
			throw new InvalidDataException("The number of contenders exceeds the available data.");
		}

		this.ContenderGUIDs = new GameEntityGUID[numContenders];

		for (int i = 0; i < numContenders; i++)
		{
			this.ContenderGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}

		this.Simulated = reader.ReadBoolean();
		this.Instant = reader.ReadBoolean();
	}
}
