/*
 * A buy order for a unit that also names a destination entity. Pack and Unpack add the destination
 * after the base buy order's fields, and the order reports the base class's authentication path.
 */
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderBuyoutTradableUnit : OrderBuyoutTradable
{
	public OrderBuyoutTradableUnit(int empireIndex, ulong tradableUID, float quantity, GameEntityGUID destination) : base(empireIndex, tradableUID, quantity)
	{
		this.Destination = destination;
	}

	[Flow(Order.Control.Core)]
	public GameEntityGUID Destination { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.Destination);
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", tradable unit uid: {0:X8}, quantity: {1}, destination: {2:X8}", this.TradableUID, this.Quantity, this.Destination);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Destination = (GameEntityGUID)reader.ReadUInt64();
	}
}
