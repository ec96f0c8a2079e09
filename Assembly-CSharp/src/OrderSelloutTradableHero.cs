/*
 * An order to sell one hero, named by its entity GUID. After the fields the sellout base packs, it
 * adds that GUID as a 64-bit value and reads it back from the same place.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderSelloutTradableHero : OrderSelloutTradable
{
	public OrderSelloutTradableHero(int empireIndex, GameEntityGUID gameEntityGUID) : base(empireIndex)
	{
		this.GameEntityGUID = gameEntityGUID;
	}

	public static StaticString AuthenticationPath = new StaticString("DepartmentOfPlanificationAndDevelopment/OrderSelloutTradableHero");

	[Flow(Order.Control.Core)]
	public GameEntityGUID GameEntityGUID { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderSelloutTradableHero.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.GameEntityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
