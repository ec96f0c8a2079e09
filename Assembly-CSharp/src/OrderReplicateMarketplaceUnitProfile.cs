/*
 * Captures a UnitProfile for replication under "GameServer/OrderReplicateMarketplaceUnitProfile".
 * It holds the barcode, body definition reference, equipment set, profile name, user-defined name
 * and an optional list of ability references. The constructor copies these from the profile and
 * uses an empty body reference or an empty equipment set when either is missing; callers set
 * ProfileAbilityReferences themselves. Pack writes the fields in a fixed order, ending with a
 * count-prefixed list of name and level pairs. Unpack reads them back in the same order and checks
 * the count with ReadCount.
 */
using System;
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderReplicateMarketplaceUnitProfile : Order
{
    public OrderReplicateMarketplaceUnitProfile(UnitProfile unitProfile)
    {
        if (unitProfile == null)
        {
            throw new ArgumentNullException("unitProfile");
        }
        this.UnitBodyDefinitionReference = (global::Cyrotor.StaticString)unitProfile.UnitBodyDefinitionReference ?? global::Cyrotor.StaticString.Empty;
        if (unitProfile.UnitEquipmentSet != null)
        {
            // The order keeps the result of Clone, not the profile's own set reference.
            this.UnitEquipmentSet = (unitProfile.UnitEquipmentSet.Clone() as UnitEquipmentSet);
        }
        else
        {
            this.UnitEquipmentSet = new UnitEquipmentSet();
        }
        this.Barcode = unitProfile.Barcode;
        this.UnitProfileName = unitProfile.Name;
        this.UserDefinedName = unitProfile.UserDefinedName;
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderReplicateMarketplaceUnitProfile");

    [Order.Flow(Order.Control.Replication)]
    public ulong Barcode { get; private set; }

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderReplicateMarketplaceUnitProfile.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Replication)]
    public global::Cyrotor.StaticString UnitBodyDefinitionReference { get; private set; }

    [Order.Flow(Order.Control.Replication)]
    public UnitEquipmentSet UnitEquipmentSet { get; private set; }

    [Order.Flow(Order.Control.Replication)]
    public UnitAbilityReference[] ProfileAbilityReferences { get; set; }

    [Order.Flow(Order.Control.Replication)]
    public global::Cyrotor.StaticString UnitProfileName { get; private set; }

    [Order.Flow(Order.Control.Replication)]
    public string UserDefinedName { get; private set; }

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
        writer.Write(this.UnitProfileName.ToString());
        writer.Write(this.UserDefinedName);
        // A null ability list is packed as a zero count, so Unpack still produces an array, which
        // is empty in that case.
        if (this.ProfileAbilityReferences == null)
        {
            writer.Write(0);
            return;
        }
        writer.Write(this.ProfileAbilityReferences.Length);
        for (int i = 0; i < this.ProfileAbilityReferences.Length; i++)
        {
            // Each ability is written as a name string followed by its 32-bit level, the pair
            // Unpack reads back to build a UnitAbilityReference.
            writer.Write(this.ProfileAbilityReferences[i].Name.ToString());
            writer.Write(this.ProfileAbilityReferences[i].Level);
        }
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
        this.UnitEquipmentSet = new UnitEquipmentSet();
        this.UnitEquipmentSet.Deserialize(reader);
        this.UnitProfileName = (global::Cyrotor.StaticString)reader.ReadString();
        this.UserDefinedName = reader.ReadString();
        // 5 is the smallest size of one ability entry: a one-byte string length prefix plus a
        // 4-byte level. For example, with 20 bytes left at most 4 abilities are accepted.
        int abilityCount = OrderReplicateMarketplaceUnitProfile.ReadCount(reader, 5);
        this.ProfileAbilityReferences = new UnitAbilityReference[abilityCount];
        for (int i = 0; i < abilityCount; i++)
        {
            // C# evaluates arguments left to right, so the name is read before the level, which
            // matches Pack's name-then-level order.
            this.ProfileAbilityReferences[i] = new UnitAbilityReference(reader.ReadString(), reader.ReadInt32());
        }
    }

    /// <summary>
    /// Reads a 32-bit count and throws InvalidDataException if it is negative. On a seekable stream
    /// it throws EndOfStreamException when the remaining bytes divided by elementSize is smaller
    /// than the count. Non-seekable streams get only the sign check.
    /// </summary>
    private static int ReadCount(BinaryReader reader, int elementSize)
    {
        int count = reader.ReadInt32();
        if (count < 0)
        {
            throw new InvalidDataException("Invalid element count.");
        }
        Stream stream = reader.BaseStream;
        if (stream.CanSeek && count > (stream.Length - stream.Position) / elementSize)
        {
            throw new EndOfStreamException();
        }
        return count;
    }
}
