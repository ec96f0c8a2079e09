/*
 * Asks to switch one contender in an encounter to a named battle strategy. The constructor refuses
 * invalid encounter or contender GUIDs and a null or empty strategy, so every order built here
 * carries all three. On the wire the base data is followed by the encounter GUID, the contender
 * GUID and the strategy as a length-prefixed string. Unpack turns that string back into a
 * StaticString.
 */
using System;
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeStrategy : Order
{
	public OrderChangeStrategy(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, StaticString strategy)
	{
		// The checks run in parameter order, so when both GUIDs are invalid the exception names
		// encounterGuid.
		if (!encounterGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "encounterGuid");
		}

		if (!contenderGuid.IsValid)
		{
			throw new ArgumentException("Game entity guid is not valid.", "contenderGuid");
		}

		if (StaticString.IsNullOrEmpty(strategy))
		{
			throw new ArgumentException("The strategy is not valid.", "strategy");
		}

		this.ContenderGUID = contenderGuid;
		this.EncounterGUID = encounterGuid;
		this.Strategy = strategy;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderChangeStrategy");

	[Order.Flow(Order.Control.ConsumeResource)]
	public StaticString Strategy { get; private set; }

	[Order.Flow(Order.Control.ConsumeResource)]
	public GameEntityGUID ContenderGUID { get; private set; }

	[Order.Flow(Order.Control.ConsumeResource)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeStrategy.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		if (writer == null)
		{
			throw new ArgumentNullException("writer");
		}

		writer.Write((ulong)this.EncounterGUID);
		writer.Write((ulong)this.ContenderGUID);
		writer.Write(this.Strategy.ToString());
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", encounter guid: {0:X8} battle strategy name: {1}.", this.EncounterGUID, this.Strategy);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		if (reader == null)
		{
			throw new ArgumentNullException("reader");
		}

		// Unpack does not repeat the constructor's checks, so an unpacked order holds whatever
		// GUIDs and strategy text the stream contained.
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
		this.Strategy = (StaticString)reader.ReadString();
	}
}
