/*
 * Carries an encounter GUID, a contender GUID, a unit GUID and a WorldPosition in a replicated
 * Order under "GameServer/OrderChangeUnitDeployment". Pack writes the three GUIDs as 64-bit values
 * after the base fields, then the position's row and column. Unpack reads them back in the same
 * sequence.
 */
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeUnitDeployment : Order
{
    public OrderChangeUnitDeployment(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, GameEntityGUID unitGuid, WorldPosition worldPosition)
    {
        this.EncounterGUID = encounterGuid;
        this.ContenderGUID = contenderGuid;
        this.UnitGUID = unitGuid;
        this.WorldPosition = worldPosition;
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderChangeUnitDeployment");

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID ContenderGUID { get; set; }

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID EncounterGUID { get; set; }

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderChangeUnitDeployment.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID UnitGUID { get; set; }

    [Order.Flow(Order.Control.Replication)]
    public WorldPosition WorldPosition { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.EncounterGUID);
        writer.Write((ulong)this.ContenderGUID);
        writer.Write((ulong)this.UnitGUID);
        // Unpack reads Row and Column back with ReadInt16, so the format depends on each of these
        // writes producing exactly two bytes.
        writer.Write(this.WorldPosition.Row);
        writer.Write(this.WorldPosition.Column);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
        this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
        // Row and Column are set on a local value and then assigned to the property as a whole,
        // because setting fields through a value type's property getter would only change a
        // temporary copy.
        WorldPosition worldPosition = default(WorldPosition);
        worldPosition.Row = reader.ReadInt16();
        worldPosition.Column = reader.ReadInt16();
        this.WorldPosition = worldPosition;
    }
}
