/*
 * Requests that an encounter, identified only by its GUID, be prepared for battle. The byte form
 * is the base order data plus the GUID as an unsigned 64-bit integer, and Unpack reads it back in
 * the same order.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderPrepareForBattle : Order
{
	public OrderPrepareForBattle(GameEntityGUID encounterGuid)
	{
		this.EncounterGUID = encounterGuid;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderPrepareForBattle");

	[Order.Flow(Order.Control.NeedResource)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderPrepareForBattle.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", encounter guid: {0}", this.EncounterGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
