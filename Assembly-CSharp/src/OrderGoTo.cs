/*
 * Carries a move order for one entity to a destination tile, with a WorldPath and an estimated
 * arrival time that travel with it when packed. The constructor starts with an empty WorldPath.
 * Unpack rebuilds every field from the stream in the order Pack wrote them.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderGoTo : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderGoTo");

	public OrderGoTo(int empireIndex, GameEntityGUID guid, WorldPosition destination) : base(empireIndex)
	{
		this.GameEntityGUID = guid;
		this.Destination = destination;
		this.WorldPath = new WorldPath();
	}

	public override StaticString Path
	{
		get
		{
			return OrderGoTo.AuthenticationPath;
		}
	}

	public GameEntityGUID GameEntityGUID { get; set; }

	[Order.Flow(Order.Control.Persistent)]
	public WorldPosition Destination { get; private set; }

	[Order.Flow(Order.Control.Persistent | Order.Control.Deductible)]
	public WorldPath WorldPath { get; private set; }

	public double EstimatedTimeOfArrival { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GameEntityGUID);
		writer.Write(this.Destination.Row);
		writer.Write(this.Destination.Column);
		this.WorldPath.Pack(writer);
		writer.Write(this.EstimatedTimeOfArrival);
	}

	public override string ToString()
	{
		// The destination printed here is the path's own destination, not the Destination
		// property.
		return base.ToString() + string.Format(", empire: {0}, guid: {1:X8}, destination: {2}", base.EmpireIndex, this.GameEntityGUID, this.WorldPath.Destination);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GameEntityGUID = reader.ReadUInt64();
		// Row and column are read as 16-bit values, so Pack must write them at that width and in
		// this order.
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.Destination = new WorldPosition(row, column);
		this.WorldPath = new WorldPath();
		this.WorldPath.Unpack(reader);
		this.EstimatedTimeOfArrival = reader.ReadDouble();
	}
}
