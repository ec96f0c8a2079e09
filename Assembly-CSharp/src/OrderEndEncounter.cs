/*
 * Tells that an encounter is over, identified by its GUID; the server's Terminate state posts it. Its
 * stream form is the base order data followed by the GUID as an unsigned 64-bit integer.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The order that ends an encounter.
/// </summary>
public class OrderEndEncounter : Order
{
	public OrderEndEncounter(GameEntityGUID encounterGUID)
	{
		this.EncounterGUID = encounterGUID;
	}

	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderEndEncounter");

	[Order.Flow(Order.Control.NeedResource)]
	public GameEntityGUID EncounterGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderEndEncounter.AuthenticationPath;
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
