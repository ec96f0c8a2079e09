/*
 * Client-to-server order that carries an empire index and the identifier of a hero to remove,
 * dispatched under its own authentication path. Its payload is laid out exactly like the injure
 * and restore orders, so the path is the only thing that tells them apart.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderRemoveHero : Order
{
    public OrderRemoveHero(int empireIndex, GameEntityGUID heroGuid) : base(empireIndex)
    {
        this.HeroGUID = heroGuid;
    }

    public static StaticString AuthenticationPath = new StaticString("DepartmentOfEducation/OrderRemoveHero");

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
        // Reads the hero identifier right after the base fields, matching Pack.
        this.HeroGUID = (GameEntityGUID)reader.ReadUInt64();
    }

    #endregion
}
