/*
 * Order listing unit GUIDs to disband. Pack writes the base fields, a 32-bit count converted with
 * HostToNetworkOrder, then each GUID as 64 bits. Unpack reverses the conversion, checks the count
 * against the remaining stream and reads the GUIDs.
 */
using System.IO;
using System.Net;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderDisbandUnits : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderDisbandUnits";

	public OrderDisbandUnits(int empireIndex, GameEntityGUID[] disbandedUnitGuids) : base(empireIndex)
	{
		this.DisbandedUnitGuids = disbandedUnitGuids;
	}

	public override StaticString Path
	{
		get
		{
			return OrderDisbandUnits.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Local)]
	public GameEntityGUID[] DisbandedUnitGuids { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(IPAddress.HostToNetworkOrder(this.DisbandedUnitGuids.Length));
		for (int i = 0; i < this.DisbandedUnitGuids.Length; i++)
		{
			writer.Write(this.DisbandedUnitGuids[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int count = IPAddress.NetworkToHostOrder(reader.ReadInt32());
		// This check must run before the array is allocated, so a corrupt count fails here rather
		// than allocating a huge array; a count of zero passes and yields an empty array.
		OrderDisbandUnits.CheckCount(reader, count, sizeof(ulong));
		this.DisbandedUnitGuids = new GameEntityGUID[count];
		for (int i = 0; i < this.DisbandedUnitGuids.Length; i++)
		{
			this.DisbandedUnitGuids[i] = reader.ReadUInt64();
		}
	}

	private static void CheckCount(BinaryReader reader, int count, int elementSize)
	{
		if (count < 0 || (reader.BaseStream.CanSeek && (long)count * elementSize > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new EndOfStreamException("Invalid element count.");
		}
	}
}
