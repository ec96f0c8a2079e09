/*
 * Carries an encounter GUID, a contender GUID and the local Steam user's ID in a replicated Order
 * under "GameServer/OrderJoinEncounterAcknowledge". The Steam ID is taken when the order is
 * constructed. Pack and Unpack exchange all three as 64-bit values in encounter, contender, Steam
 * ID order.
 */
using System.IO;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderJoinEncounterAcknowledge : Order
{
    public OrderJoinEncounterAcknowledge(GameEntityGUID encounterGuid, GameEntityGUID contenderGUID)
    {
        this.EncounterGUID = encounterGuid;
        this.ContenderGUID = contenderGUID;
        // SteamID.Zero is kept when SteamAPI exposes no SteamUser, so the order can still be built
        // and packed without a Steam user, and receivers then see a zero ID.
        this.SteamIDUser = SteamID.Zero;
        SteamUser steamUser = SteamAPI.SteamUser;
        if (steamUser != null)
        {
            this.SteamIDUser = steamUser.SteamID;
        }
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderJoinEncounterAcknowledge");

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID ContenderGUID { get; private set; }

    [Order.Flow(Order.Control.Replication)]
    public GameEntityGUID EncounterGUID { get; private set; }

    [Order.Flow(Order.Control.Replication)]
    public SteamID SteamIDUser { get; private set; }

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderJoinEncounterAcknowledge.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.EncounterGUID);
        writer.Write((ulong)this.ContenderGUID);
        writer.Write((ulong)this.SteamIDUser);
    }

    public override string ToString()
    {
        return base.ToString() + string.Format(", encounter guid: {0}, contenderguid: {1}", this.EncounterGUID, this.ContenderGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
        this.ContenderGUID = (GameEntityGUID)reader.ReadUInt64();
        // The raw 64-bit value is wrapped in a new SteamID, which matches the ulong cast used in
        // Pack.
        this.SteamIDUser = new SteamID(reader.ReadUInt64());
    }
}
