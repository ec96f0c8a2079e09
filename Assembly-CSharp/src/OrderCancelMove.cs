/*
 * Order that cancels an army's move. The army is identified by its GUID, the only payload Pack and
 * Unpack carry after the base data.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using Cyrotor.Xml.Serialization;
using System;

public class OrderCancelMove : Order
{
    public new static StaticString AuthenticationPath = "DepartmentOfTransportation/OrderCancelMove";

    /// <summary>
    /// Both constructors reject an unusable army before any GUID is stored: a null Army or an
    /// invalid GUID throws.
    /// </summary>
    public OrderCancelMove(int empireIndex, Army army) : base(empireIndex)
    {
        if (army == null)
        {
            throw new ArgumentNullException("army");
        }
        this.GameEntityGUID = army.GUID;
    }

    public OrderCancelMove(int empireIndex, GameEntityGUID armyGUID) : base(empireIndex)
    {
        if (!armyGUID.IsValid)
        {
            throw new InvalidOperationException("army");
        }
        this.GameEntityGUID = armyGUID;
    }

    public GameEntityGUID GameEntityGUID { get; private set; }

    public override StaticString Path
    {
        get
        {
            return OrderCancelMove.AuthenticationPath;
        }
    }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.GameEntityGUID);
    }

    public override string ToString()
    {
        return base.ToString() + "Army = " + this.GameEntityGUID;
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        // Reads the GUID as a 64-bit value after the base data, matching the order Pack writes it
        // in.
        this.GameEntityGUID = reader.ReadUInt64();
    }
}
