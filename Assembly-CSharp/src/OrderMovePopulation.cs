/*
 * Order on the DepartmentOfDefense path that moves an amount of population in a city from one
 * property name to another. FinalFromValue and FinalToValue are tagged Authority rather than User
 * and are not set by the constructor. All six fields are packed and unpacked in the same fixed
 * order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderMovePopulation : Order
{
	public OrderMovePopulation(int empireIndex, GameEntityGUID cityGUID, StaticString from, StaticString to, int amount) : base(empireIndex)
	{
		CityGUID = cityGUID;
		FromPropertyName = from;
		ToPropertyName = to;
		MovedAmount = amount;
	}

	public override StaticString Path
	{
		get
		{
			return AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.User)]
	public int MovedAmount
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.User)]
	public GameEntityGUID CityGUID
	{
		get;
		set;
	}

	/// <summary>
	/// Left at its default by the constructor, so a freshly built order packs 0 for both final
	/// values.
	/// </summary>
	[Order.Flow(Order.Control.Authority)]
	public int FinalFromValue
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Authority)]
	public int FinalToValue
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.User)]
	public StaticString FromPropertyName
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.User)]
	public StaticString ToPropertyName
	{
		get;
		set;
	}

	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderMovePopulation";

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)CityGUID);
		writer.Write(MovedAmount);
		// Property names are written as length-prefixed strings via ToString and come back through
		// ReadString, assigned straight to the StaticString properties.
		writer.Write(FromPropertyName.ToString());
		writer.Write(ToPropertyName.ToString());
		writer.Write(FinalFromValue);
		writer.Write(FinalToValue);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		CityGUID = (GameEntityGUID)reader.ReadUInt64();
		MovedAmount = reader.ReadInt32();
		FromPropertyName = reader.ReadString();
		ToPropertyName = reader.ReadString();
		FinalFromValue = reader.ReadInt32();
		FinalToValue = reader.ReadInt32();
	}
}
