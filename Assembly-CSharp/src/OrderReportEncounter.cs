/*
 * Asks for a report on one encounter, identified by its GUID. Its stream form is the base order
 * data followed by the GUID as an unsigned 64-bit integer, and Unpack reads them back in the same
 * order.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderReportEncounter : Order
{
	public OrderReportEncounter(GameEntityGUID guid)
	{
		this.EncounterGUID = guid;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderReportEncounter");

	[Order.Flow(Order.Control.NeedResource)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderReportEncounter.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
