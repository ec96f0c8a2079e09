/*
 * Client-to-server order that names, for an empire index, a hero to restore. Like the other hero
 * orders, it serializes only the base fields plus the hero identifier.
 */
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderRestoreHero : Order
{
    public OrderRestoreHero(int empireIndex, GameEntityGUID heroGuid) : base(empireIndex)
    {
        this.HeroGUID = heroGuid;
    }

    public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderRestoreHero");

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
        // Cast to an unsigned 64-bit value so the identifier takes exactly eight bytes on the
        // wire.
        writer.Write((ulong)this.HeroGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.HeroGUID = (GameEntityGUID)reader.ReadUInt64();
    }

    #endregion
}
