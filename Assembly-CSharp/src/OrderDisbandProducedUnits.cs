/*
 * Order listing produced unit GUIDs to disband within the city given as ContextGUID. Pack writes
 * the base fields, the city GUID, a 32-bit element count and then each GUID. Unpack mirrors that
 * order and validates the count before allocating.
 */
using System.IO;
using System.Net;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderDisbandProducedUnits : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderDestroyProducedUnits";

	public OrderDisbandProducedUnits(int empireIndex, GameEntityGUID cityGuid, GameEntityGUID[] producedUnitGuids) : base(empireIndex)
	{
		this.ContextGUID = cityGuid;
		this.ProducedUnitGuids = producedUnitGuids;
	}

	[Order.Flow(Order.Control.Local)]
	public GameEntityGUID ContextGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderDisbandProducedUnits.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Local)]
	public GameEntityGUID[] ProducedUnitGuids { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ContextGUID);
		// The count goes through HostToNetworkOrder here and NetworkToHostOrder on read, so both
		// ends must convert it; orders such as OrderSellUnits write their counts unconverted.
		writer.Write(IPAddress.HostToNetworkOrder(this.ProducedUnitGuids.Length));
		for (int i = 0; i < this.ProducedUnitGuids.Length; i++)
		{
			writer.Write(this.ProducedUnitGuids[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ContextGUID = reader.ReadUInt64();
		int count = IPAddress.NetworkToHostOrder(reader.ReadInt32());
		OrderDisbandProducedUnits.CheckCount(reader, count, sizeof(ulong));
		this.ProducedUnitGuids = new GameEntityGUID[count];
		for (int i = 0; i < this.ProducedUnitGuids.Length; i++)
		{
			this.ProducedUnitGuids[i] = reader.ReadUInt64();
		}
	}

	/// <summary>
	/// Rejects negative counts and, on seekable streams, counts that need more bytes than remain: 3
	/// GUIDs at 8 bytes need 24, so 16 remaining bytes throws. The long cast stops the product from
	/// overflowing int.
	/// </summary>
	private static void CheckCount(BinaryReader reader, int count, int elementSize)
	{
		if (count < 0 || (reader.BaseStream.CanSeek && (long)count * elementSize > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new EndOfStreamException("Invalid element count.");
		}
	}
}
