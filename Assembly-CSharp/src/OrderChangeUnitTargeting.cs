/*
 * Carries a unit's targeting choice in an encounter as a replicated Order under
 * "GameServer/OrderChangeUnitTargeting". The three constructors give either no intention, a world
 * position only, or a target GUID plus a position, each wrapped in a UnitTargetingIntention built
 * with the unit GUID. Pack writes the three GUIDs, a presence flag, and then the intention's own
 * packed data when one exists. Unpack mirrors this and creates an intention only when the flag is
 * true.
 */
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderChangeUnitTargeting : Order
{
    public OrderChangeUnitTargeting(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, GameEntityGUID unitGuid)
    {
        this.EncounterGUID = encounterGuid;
        this.ContenderGUID = contenderGuid;
        this.UnitGUID = unitGuid;
        // With no position given, the intention stays null, and Pack encodes that as a false flag
        // with nothing after it.
        this.TargetingIntention = null;
    }

    public OrderChangeUnitTargeting(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, GameEntityGUID unitGuid, WorldPosition worldPosition)
    {
        this.EncounterGUID = encounterGuid;
        this.ContenderGUID = contenderGuid;
        this.UnitGUID = unitGuid;
        this.TargetingIntention = new UnitTargetingIntention(unitGuid, worldPosition);
    }

    public OrderChangeUnitTargeting(GameEntityGUID encounterGuid, GameEntityGUID contenderGuid, GameEntityGUID unitGuid, GameEntityGUID targetGuid, WorldPosition worldPosition)
    {
        this.EncounterGUID = encounterGuid;
        this.ContenderGUID = contenderGuid;
        this.UnitGUID = unitGuid;
        this.TargetingIntention = new UnitTargetingIntention(unitGuid, targetGuid, worldPosition);
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderChangeUnitTargeting");

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID ContenderGUID { get; set; }

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID EncounterGUID { get; set; }

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderChangeUnitTargeting.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Replication)]
    public UnitTargetingIntention TargetingIntention { get; private set; }

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID UnitGUID { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.EncounterGUID);
        writer.Write((ulong)this.ContenderGUID);
        writer.Write((ulong)this.UnitGUID);
        // The boolean tells Unpack whether intention bytes follow. Without it, a reader could not
        // tell where the order's data ends.
        writer.Write(this.TargetingIntention != null);
        if (this.TargetingIntention != null)
        {
            this.TargetingIntention.Pack(writer);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
        this.UnitGUID = (GameEntityGUID)reader.ReadUInt64();
        // When the flag is false, nothing more is read and this method leaves TargetingIntention
        // unassigned.
        if (reader.ReadBoolean())
        {
            // A blank intention is created and then filled by its own Unpack, which must consume
            // exactly what UnitTargetingIntention.Pack wrote.
            this.TargetingIntention = new UnitTargetingIntention();
            this.TargetingIntention.Unpack(reader);
        }
    }
}
