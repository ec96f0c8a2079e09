/*
 * Order to move an army straight to a world position, carrying the army GUID and the destination.
 * Pack writes the base fields, the GUID, then the destination's row and column. Unpack reads the
 * GUID and two 16-bit values in that order and builds a new WorldPosition from them.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderTeleportArmy : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTransportation/OrderTeleportArmy";

	public OrderTeleportArmy(int empireIndex, GameEntityGUID armyGUID, WorldPosition destination) : base(empireIndex)
	{
		this.ArmyGUID = armyGUID;
		this.Destination = destination;
	}

	[Order.Flow(Order.Control.Local)]
	public GameEntityGUID ArmyGUID
	{
		get;
		private set;
	}

	public override StaticString Path
	{
		get
		{
			return OrderTeleportArmy.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Local)]
	public WorldPosition Destination
	{
		get;
		private set;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ArmyGUID);
		// Row must be written before Column to match the read order in Unpack.
		writer.Write(this.Destination.Row);
		writer.Write(this.Destination.Column);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", empire: {0}, guid: {1:X8}, destination: {2}", this.EmpireIndex, this.ArmyGUID, this.Destination);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGUID = reader.ReadUInt64();
		short row = reader.ReadInt16();
		short column = reader.ReadInt16();
		this.Destination = new WorldPosition(row, column);
	}
}
