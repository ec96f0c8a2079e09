/*
 * Describes a server order that spawns an army, carrying a GUID, a grid position, a level and a
 * list of unit descriptors that each name a design. The constructors chain outward from the empire
 * index, so each overload sets only what it adds. Pack and Unpack must write and read the fields
 * in exactly the same order and widths, because the stream carries no field tags.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;


public class OrderSpawnArmy : Order
{
    public static StaticString AuthenticationPath = (StaticString)"DepartmentOfDefense/OrderSpawnArmy";

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID GameEntityGUID { get; set; }

    [Order.Flow(Order.Control.PostPone)]
    public DepartmentOfDefense.UnitDescriptor[] UnitDescriptors { get; set; }

    [Order.Flow(Order.Control.All)]
    public WorldPosition WorldPosition { get; set; }

    [Order.Flow(Order.Control.All)]
    public int Level { get; set; }

    public override StaticString Path { get { return OrderSpawnArmy.AuthenticationPath; } }

    /// <summary>
    /// These defaults mean Pack never meets a null descriptor array: when no designs are given, it
    /// writes a count of 0.
    /// </summary>
    public OrderSpawnArmy(int empireIndex) : base(empireIndex)
    {
        GameEntityGUID = GameEntityGUID.Zero;
        UnitDescriptors = new DepartmentOfDefense.UnitDescriptor[0];
        Level = 0;
    }

    public OrderSpawnArmy(int empireIndex, WorldPosition worldPosition)
        : this(empireIndex)
    {
        WorldPosition = worldPosition;
    }

    public OrderSpawnArmy(int empireIndex, WorldPosition worldPosition, params StaticString[] unitDesignsByName)
        : this(empireIndex, worldPosition)
    {
        // A null names array keeps the empty array set by the first constructor; for example,
        // names {A, B} give two descriptors with Zero GUIDs and the design names A and B.
        if (unitDesignsByName != null)
        {
            UnitDescriptors = new DepartmentOfDefense.UnitDescriptor[unitDesignsByName.Length];
            for (int i = 0; i < UnitDescriptors.Length; i++)
            {
                UnitDescriptors[i].GameEntityGUID = GameEntityGUID.Zero;
                UnitDescriptors[i].UnitDesignName = unitDesignsByName[i];
            }
        }
    }

    /// <summary>
    /// Chains through the names constructor first, so Level is set last and replaces the default of
    /// 0.
    /// </summary>
    public OrderSpawnArmy(int empireIndex, WorldPosition worldPosition, int level, params StaticString[] unitDesignsByName)
        : this(empireIndex, worldPosition, unitDesignsByName)
    {
        Level = level;
    }

    public override void Pack(BinaryWriter writer)
    {
        // Base fields go first, and Unpack calls base.Unpack first to stay aligned with them.
        base.Pack(writer);
        writer.Write((ulong)GameEntityGUID);
        writer.Write(WorldPosition.Row);
        writer.Write(WorldPosition.Column);
        // The count is narrowed to short, the width that Unpack reads back.
        writer.Write((short)UnitDescriptors.Length);
        for (int i = 0; i < UnitDescriptors.Length; i++)
        {
            writer.Write((ulong)UnitDescriptors[i].GameEntityGUID);
            writer.Write((string)UnitDescriptors[i].UnitDesignName);
        }
        // Level is written last, after all descriptors, to match the final ReadInt32 in Unpack.
        writer.Write(Level);
    }

    public override string ToString()
    {
        return base.ToString() + string.Format(", empire: {0}, guid: {1:X8}, position: (row: {2}, column: {3}), level: {4}", new object[] { EmpireIndex, GameEntityGUID, WorldPosition.Row, WorldPosition.Column, Level });
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();

        // Row and column come back as 16-bit values, in the order Pack wrote them.
        short row = reader.ReadInt16();
        short column = reader.ReadInt16();
        WorldPosition = new WorldPosition(row, column);

        int count = reader.ReadInt16();
        UnitDescriptors = new DepartmentOfDefense.UnitDescriptor[count];
        for (int i = 0; i < UnitDescriptors.Length; i++)
        {
            UnitDescriptors[i].GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
            UnitDescriptors[i].UnitDesignName = (StaticString)reader.ReadString();
        }

        Level = reader.ReadInt32();
    }
}
