/*
 * Order that asks for a unit of a named design and level to be spawned into a destination
 * garrison. It is routed by its DepartmentOfDefense/OrderSpawnUnit path and sent as binary through
 * Pack and Unpack.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;


public class OrderSpawnUnit : Order
{
	public OrderSpawnUnit(int empireIndex) : base(empireIndex)
	{
		// Both constructors start UnitGUID at GameEntityGUID.Zero; only the setter or Unpack
		// changes it.
		this.UnitGUID = GameEntityGUID.Zero;
		this.DestinationGarrisonGUID = GameEntityGUID.Zero;
		this.UnitDesignName = string.Empty;
		this.Level = 0;
	}

	public OrderSpawnUnit(int empireIndex, int level, StaticString unitDesignName, GameEntityGUID garrisonGUID) : base(empireIndex)
	{
		this.UnitGUID = GameEntityGUID.Zero;
		this.DestinationGarrisonGUID = garrisonGUID;
		this.UnitDesignName = unitDesignName;
		this.Level = level;
	}

	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderSpawnUnit";

	public override StaticString Path
	{
		get
		{
			return OrderSpawnUnit.AuthenticationPath;
		}
	}

	[global::Cyrotor.Unity.Game.Orders.Order.Flow((global::Cyrotor.Unity.Game.Orders.Order.Control)3)]
	public GameEntityGUID UnitGUID { get; set; }

	[global::Cyrotor.Unity.Game.Orders.Order.Flow((global::Cyrotor.Unity.Game.Orders.Order.Control)3)]
	public GameEntityGUID DestinationGarrisonGUID { get; set; }

	[global::Cyrotor.Unity.Game.Orders.Order.Flow((global::Cyrotor.Unity.Game.Orders.Order.Control)3)]
	public int Level { get; set; }

	[global::Cyrotor.Unity.Game.Orders.Order.Flow((global::Cyrotor.Unity.Game.Orders.Order.Control)4)]
	public StaticString UnitDesignName { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// These fields follow the base order's data in a fixed sequence that Unpack reads back in
		// the same order, so adding or reordering a field means changing both methods together.
		writer.Write((ulong)this.UnitGUID);
		writer.Write((ulong)this.DestinationGarrisonGUID);
		writer.Write(this.Level);
		writer.Write(this.UnitDesignName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
		this.DestinationGarrisonGUID = (GameEntityGUID)reader.ReadUInt64();
		this.Level = reader.ReadInt32();
		this.UnitDesignName = reader.ReadString();
	}
}
