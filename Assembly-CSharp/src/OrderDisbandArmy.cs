/*
 * Order to disband an army, carrying the army GUID and a city GUID; both are written after the
 * base fields as 64-bit values, army first, and read back in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderDisbandArmy : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderDisbandArmy";

	public OrderDisbandArmy(int empireIndex, GameEntityGUID armyGuid) : base(empireIndex)
	{
		this.ArmyGuid = armyGuid;
	}

	public override StaticString Path
	{
		get
		{
			return OrderDisbandArmy.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Local)]
	public GameEntityGUID ArmyGuid { get; set; }

	/// <summary>
	/// The constructor does not set this, so it stays at its default value unless assigned before
	/// packing.
	/// </summary>
	[Order.Flow(Order.Control.Golem)]
	public GameEntityGUID CityGuid { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ArmyGuid);
		writer.Write(this.CityGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ArmyGuid = reader.ReadUInt64();
		this.CityGuid = reader.ReadUInt64();
	}
}
