/*
 * An order reporting that one empire has discovered another at a world position. Pack writes the
 * base data, the initiator index, the discovered index, and then the position's row and column.
 * Unpack reads the same values in the same order and rebuilds the position from them.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderNotifyEmpireDiscovery : Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderNotifyEmpireDiscovery";

    public OrderNotifyEmpireDiscovery(int initiatorEmpireIndex, int discoveredEmpireIndex, WorldPosition discoveryPosition)
    {
        this.InitiatorEmpireIndex = initiatorEmpireIndex;
        this.DiscoveredEmpireIndex = discoveredEmpireIndex;
        this.DiscoveryPosition = discoveryPosition;
    }

    [Order.Flow(Order.Control.Parameter)]
    public int InitiatorEmpireIndex { get; private set; }

    [Order.Flow(Order.Control.Parameter)]
    public int DiscoveredEmpireIndex { get; private set; }

    [Order.Flow(Order.Control.Parameter)]
    public WorldPosition DiscoveryPosition { get; private set; }

    public override StaticString Path
    {
        get
        {
            return OrderNotifyEmpireDiscovery.AuthenticationPath;
        }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.InitiatorEmpireIndex);
        writer.Write(this.DiscoveredEmpireIndex);
        // Unpack reads the row and column as 16-bit integers, so the widths written here must
        // match for the stream to stay aligned.
        writer.Write(this.DiscoveryPosition.Row);
        writer.Write(this.DiscoveryPosition.Column);
    }

    public override string ToString()
    {
        // The text labelled "target empire index" shows DiscoveredEmpireIndex.
        return base.ToString() + string.Format(", initiator empire index: {0}, target empire index: {1}, discovery position: {2}", this.InitiatorEmpireIndex, this.DiscoveredEmpireIndex, this.DiscoveryPosition);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.InitiatorEmpireIndex = reader.ReadInt32();
        this.DiscoveredEmpireIndex = reader.ReadInt32();
        // The row is read before the column, matching the order in Pack.
        var row = reader.ReadInt16();
        var column = reader.ReadInt16();
        // The position is built from the two values read separately.
        this.DiscoveryPosition = new WorldPosition(row, column);
    }
}
