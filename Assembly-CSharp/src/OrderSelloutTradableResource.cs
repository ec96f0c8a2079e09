/*
 * An order to sell an amount of one resource, named as a string. Unlike the unit and booster
 * sellouts, the caller gives the quantity rather than having it counted. The name is packed after
 * the base fields.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderSelloutTradableResource : OrderSelloutTradable
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderSelloutTradableResources");

	public OrderSelloutTradableResource(int empireIndex, string resourceName, float quantity) : base(empireIndex)
	{
		this.Quantity = quantity;
		this.ResourceName = resourceName;
	}

	[Flow(Order.Control.Core)]
	public string ResourceName { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderSelloutTradableResource.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// BinaryWriter.Write(string) throws on null, so the resource name must be set before
		// packing.
		writer.Write(this.ResourceName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ResourceName = reader.ReadString();
	}
}
