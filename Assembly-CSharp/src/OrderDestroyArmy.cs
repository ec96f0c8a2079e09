/*
 * Order that names one army by GUID for destruction; its wire data is the base order fields
 * followed by the army GUID as a single 64-bit value, read back in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderDestroyArmy : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderDestroyArmy";

	public OrderDestroyArmy(int empireIndex, GameEntityGUID armyGuid) : base(empireIndex)
	{
		this.ArmyGuid = armyGuid;
	}

	public override StaticString Path
	{
		get
		{
			return OrderDestroyArmy.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Data)]
	public GameEntityGUID ArmyGuid { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ArmyGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGuid = reader.ReadUInt64();
	}
}
