/*
 * Order listing unit GUIDs to sell. Pack writes the base fields, a plain 32-bit count and each
 * GUID as 64 bits, and Unpack reads them back in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSellUnits : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderSellUnits";

	public OrderSellUnits(int empireIndex, GameEntityGUID[] unitGuids) : base(empireIndex)
	{
		this.UnitGUIDs = unitGuids;
	}

	[Order.Flow(Order.Control.Local)]
	public GameEntityGUID[] UnitGUIDs { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderSellUnits.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.UnitGUIDs.Length);
		for (int i = 0; i < this.UnitGUIDs.Length; i++)
		{
			writer.Write(this.UnitGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int unitCount = reader.ReadInt32();
		OrderSellUnits.CheckCount(reader, unitCount, sizeof(ulong));
		this.UnitGUIDs = new GameEntityGUID[unitCount];
		for (int i = 0; i < unitCount; i++)
		{
			this.UnitGUIDs[i] = reader.ReadUInt64();
		}
	}

	/// <summary>
	/// Throws EndOfStreamException for a negative count or, when the stream can seek, a count whose
	/// 8-byte entries would run past its end; a non-seekable stream only gets the negative check.
	/// </summary>
	private static void CheckCount(BinaryReader reader, int count, int elementSize)
	{
		if (count < 0 || (reader.BaseStream.CanSeek && (long)count * elementSize > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new EndOfStreamException("Invalid element count.");
		}
	}
}
