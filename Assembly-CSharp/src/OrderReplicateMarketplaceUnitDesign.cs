/*
 * Captures a UnitDesign's barcode, body definition reference and equipment set for replication
 * under "GameServer/OrderReplicateMarketplaceUnitDesign". The constructor stores the result of
 * Clone rather than the design's own set reference, and puts empty values in place of missing
 * parts. Pack writes the barcode, the body reference string and the set's own serialization.
 * Unpack rebuilds them in the same order.
 */
using System;
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderReplicateMarketplaceUnitDesign : Order
{
    public OrderReplicateMarketplaceUnitDesign(UnitDesign unitDesign)
    {
        if (unitDesign == null)
        {
            throw new ArgumentNullException("unitDesign");
        }
        // A null body reference becomes StaticString.Empty, so Pack's ToString call always has an
        // instance to work on.
        this.UnitBodyDefinitionReference = (global::Cyrotor.StaticString)unitDesign.UnitBodyDefinitionReference ?? global::Cyrotor.StaticString.Empty;
        if (unitDesign.UnitEquipmentSet != null)
        {
            this.UnitEquipmentSet = (unitDesign.UnitEquipmentSet.Clone() as UnitEquipmentSet);
        }
        else
        {
            // A design without an equipment set gets an empty one, so Pack can always call
            // Serialize.
            this.UnitEquipmentSet = new UnitEquipmentSet();
        }
        this.Barcode = unitDesign.Barcode;
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderReplicateMarketplaceUnitDesign");

    [Order.Flow(Order.Control.Replication)]
    public ulong Barcode { get; private set; }

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderReplicateMarketplaceUnitDesign.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Replication)]
    public global::Cyrotor.StaticString UnitBodyDefinitionReference { get; private set; }

    [Order.Flow(Order.Control.Replication)]
    public UnitEquipmentSet UnitEquipmentSet { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        base.Pack(writer);
        writer.Write(this.Barcode);
        writer.Write(this.UnitBodyDefinitionReference.ToString());
        this.UnitEquipmentSet.Serialize(writer);
    }

    public override void Unpack(BinaryReader reader)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        base.Unpack(reader);
        this.Barcode = reader.ReadUInt64();
        this.UnitBodyDefinitionReference = (global::Cyrotor.StaticString)reader.ReadString();
        // A fresh set is created and filled by Deserialize, which must consume exactly the bytes
        // Serialize produced, or nothing after it is read correctly.
        this.UnitEquipmentSet = new UnitEquipmentSet();
        this.UnitEquipmentSet.Deserialize(reader);
    }
}
