/*
 * Order on the DepartmentOfTheInterior path for a population buyout in one city. Only the city
 * identifier is packed after the base data. PopulationNames and PopulationValues are neither set
 * by the constructor nor included in Pack or Unpack.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderBuyOutPopulation : Order
{
	public OrderBuyOutPopulation(int empireIndex, GameEntityGUID cityGuid) : base(empireIndex)
	{
		CityGuid = cityGuid;
	}

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.User)]
	public GameEntityGUID CityGuid
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.User)]
	public StaticString[] PopulationNames
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.User)]
	public float[] PopulationValues
	{
		get;
		set;
	}

	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderBuyOutPopulation";

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)CityGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		CityGuid = (GameEntityGUID)reader.ReadUInt64();
	}
}
