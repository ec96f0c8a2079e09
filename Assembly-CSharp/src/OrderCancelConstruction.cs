/*
 * Order to cancel one construction within a context entity, routed by its authentication path.
 * Both identifiers have private setters and are filled only by the constructor and by Unpack.
 * ToString appends both in X8 format.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCancelConstruction : Order
{
    public OrderCancelConstruction(int empireIndex, GameEntityGUID contextGUID, GameEntityGUID constructionGUID) : base(empireIndex)
    {
        this.ConstructionGameEntityGUID = constructionGUID;
        this.ContextGUID = contextGUID;
    }

    public static StaticString AuthenticationPath = new StaticString("DepartmentOfIndustry/OrderCancelConstruction");

    public GameEntityGUID ContextGUID { get; private set; }

    public GameEntityGUID ConstructionGameEntityGUID { get; private set; }
    
    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    public override string ToString()
    {
        return base.ToString() + string.Format(", context guid: {0:X8}, contruction guid: {1:X8}", this.ContextGUID, this.ConstructionGameEntityGUID);
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // The construction identifier is written before the context identifier, the reverse of the
        // constructor's argument order. Unpack reads them in this written order.
        writer.Write((ulong)this.ConstructionGameEntityGUID);
        writer.Write((ulong)this.ContextGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
        this.ContextGUID = (GameEntityGUID)reader.ReadUInt64();
    }
}
