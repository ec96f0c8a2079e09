/*
 * Client-to-server order that carries an empire index and names a hero to injure, routed through
 * its authentication path. Its payload is the base order's fields followed by the hero identifier
 * as one unsigned 64-bit value.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderInjureHero : Order
{
    public OrderInjureHero(int empireIndex, GameEntityGUID heroGuid) : base(empireIndex)
    {
        this.HeroGUID = heroGuid;
    }

    public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderInjureHero");

    [Order.Flow(Order.Control.ClientToServer)]
    public GameEntityGUID HeroGUID { get; set; }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    #region IPackable Members

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.HeroGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        // Must mirror Pack: the base fields first, then the eight-byte hero identifier.
        this.HeroGUID = (GameEntityGUID)reader.ReadUInt64();
    }

    #endregion
}
