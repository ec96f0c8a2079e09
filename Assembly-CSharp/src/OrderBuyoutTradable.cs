/*
 * An order for an empire to buy a quantity of one market tradable, named by its UID. UID and
 * quantity are fixed by the constructor, while price and category tendency are set afterwards.
 * Pack and Unpack add UID, quantity, price and tendency after the base order fields, in an order
 * both sides must share.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderBuyoutTradable : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderBuyTradable");

	public OrderBuyoutTradable(int empireIndex, ulong tradableUID, float quantity) : base(empireIndex)
	{
		this.TradableUID = tradableUID;
		this.Quantity = quantity;
	}

	[Flow(Order.Control.IndexChecksum)]
	public float Price { get; set; }

	[Flow(Order.Control.Core)]
	public float Quantity { get; private set; }

	[Flow(Order.Control.Core)]
	public ulong TradableUID { get; private set; }

	[Flow(Order.Control.IndexChecksum)]
	public float UpdatedTradableCategoryTendency { get; set; }

	/// <summary>
	/// OrderBuyoutTradableUnit does not override this, so unit buyouts report the same path.
	/// </summary>
	public override StaticString Path
	{
		get
		{
			return OrderBuyoutTradable.AuthenticationPath;
		}
	}

	public override string ToString()
	{
		// X8 pads the UID to at least eight hex digits, and larger values print in full.
		return base.ToString() + string.Format(", tradable uid: {0:X8}, quantity: {1}", this.TradableUID, this.Quantity);
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.TradableUID);
		writer.Write(this.Quantity);
		writer.Write(this.Price);
		writer.Write(this.UpdatedTradableCategoryTendency);
	}

	/// <summary>
	/// Reads in exactly the order Pack writes: an 8-byte UID, then three 4-byte floats.
	/// </summary>
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TradableUID = reader.ReadUInt64();
		this.Quantity = reader.ReadSingle();
		this.Price = reader.ReadSingle();
		this.UpdatedTradableCategoryTendency = reader.ReadSingle();
	}
}
