/*
 * Order asking to move one construction in a city's queue to a wanted position index. The city and
 * construction identifiers flow from client to server and have private setters. The wanted index
 * is marked as set by the server.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderMoveConstruction : Order
{
    public OrderMoveConstruction(int empireIndex, GameEntityGUID cityGUID, GameEntityGUID constructionGUID, int wantedPositionIndex) : base(empireIndex)
    {
        this.ContextGUID = cityGUID;
        this.ConstructionGameEntityGUID = constructionGUID;
        this.WantedPositionIndex = wantedPositionIndex;
    }

    public static StaticString AuthenticationPath = new StaticString("DepartmentOfIndustry/OrderMoveConstruction");

    [Order.Flow(Order.Control.ClientToServer)]
    public GameEntityGUID ContextGUID { get; private set; }

    [Order.Flow(Order.Control.ClientToServer)]
    public GameEntityGUID ConstructionGameEntityGUID { get; private set; }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    /// <summary>
    /// Unlike the identifiers, this index keeps a public setter and can be changed after the order
    /// is built.
    /// </summary>
    [Order.Flow(Order.Control.SetByServer)]
    public int WantedPositionIndex { get; set; }

    #region IPackable Members

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // The context goes first, then the construction, then the four-byte index. This layout
        // differs from the cancel order's, and Unpack follows the sequence here.
        writer.Write((ulong)this.ContextGUID);
        writer.Write((ulong)this.ConstructionGameEntityGUID);
        writer.Write(this.WantedPositionIndex);
    }

    public override string ToString()
    {
        return base.ToString() + string.Format(", city guid: {0:X8}, constructible element guid: {1:X8}, wanted position index: {2}", this.ContextGUID, this.ConstructionGameEntityGUID, this.WantedPositionIndex);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.ContextGUID = (GameEntityGUID)reader.ReadUInt64();
        this.ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
        this.WantedPositionIndex = reader.ReadInt32();
    }

    #endregion
}
