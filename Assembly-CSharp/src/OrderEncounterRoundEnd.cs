/*
 * Tells that the current round of one encounter has ended, and carries only the encounter GUID.
 * Its byte form is the base order data followed by the GUID as an unsigned 64-bit integer, and
 * Unpack reads them back in that order.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderEncounterRoundEnd : Order
{
	public OrderEncounterRoundEnd(GameEntityGUID encounterGUID)
	{
		this.EncounterGUID = encounterGUID;
	}

	public static readonly StaticString AuthenticationPath = new StaticString("GameServer/OrderRoundEnd");

	[Order.Flow(Order.Control.ConsumeResource | Order.Control.NeedResource)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderEncounterRoundEnd.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", encounter guid: {0:X8}", this.EncounterGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
