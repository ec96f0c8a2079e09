/*
 * Network order that asks for a hero to be generated for an empire under the given unit profile
 * name, with the server sending back the GUID of the new hero.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

public class OrderGenerateHero : Order
{
    public OrderGenerateHero(int empireIndex)
        : base(empireIndex)
    {
        // Zero GUID and empty name give Pack defined values before either property has been set.
        this.HeroGUID = GameEntityGUID.Zero;
        this.UnitProfileName = StaticString.Empty;
    }

    public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderGenerateHero");

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    /// <summary>
    /// Flows only from server to client, so the client does not provide the hero GUID.
    /// </summary>
    [global::Cyrotor.Unity.Game.Orders.Order.Flow(global::Cyrotor.Unity.Game.Orders.Order.Control.ServerToClient)]
    public GameEntityGUID HeroGUID { get; set; }

    [global::Cyrotor.Unity.Game.Orders.Order.Flow(global::Cyrotor.Unity.Game.Orders.Order.Control.ClientToServerAndServerToClient)]
    public StaticString UnitProfileName { get; set; }

    /// <summary>
    /// Writes the base fields, then the GUID as a 64-bit value, then the profile name as a string;
    /// Unpack must read these back in the same order.
    /// </summary>
    public override void Pack(global::System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.HeroGUID);
        writer.Write(this.UnitProfileName.ToString());
    }

    public override void Unpack(global::System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.HeroGUID = (GameEntityGUID)reader.ReadUInt64();
        this.UnitProfileName = reader.ReadString();
    }
}
