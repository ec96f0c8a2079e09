/*
 * Order naming units to heal by GUID. The constructor copies each unit's GUID in enumeration
 * order. Pack writes a plain 32-bit count and then the GUIDs, and Unpack validates the count
 * against the remaining stream before reading them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderHealUnits : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderHealUnits";

	public OrderHealUnits(int empireIndex, IEnumerable<Unit> units) : base(empireIndex)
	{
		// The units sequence is enumerated twice: once here to size the array and once in the loop
		// below to fill it.
		int unitCount = units.Count<Unit>();
		this.UnitGUIDs = new GameEntityGUID[unitCount];
		int unitIndex = 0;
		foreach (Unit unit in units)
		{
			this.UnitGUIDs[unitIndex] = unit.GUID;
			unitIndex++;
		}
	}

	[Order.Flow(Order.Control.Local)]
	public GameEntityGUID[] UnitGUIDs { get; set; }

	[Order.Flow(Order.Control.Local)]
	public ConstructionCost[] Costs { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderHealUnits.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The count is written unconverted, unlike the network-order counts in OrderDisbandUnits,
		// so Unpack reads it with a plain ReadInt32.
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
		OrderHealUnits.CheckCount(reader, unitCount, sizeof(ulong));
		this.UnitGUIDs = new GameEntityGUID[unitCount];
		for (int i = 0; i < unitCount; i++)
		{
			this.UnitGUIDs[i] = reader.ReadUInt64();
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
