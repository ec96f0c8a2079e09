/*
 * Order to destroy one city. It carries only the city's GUID, which is set when the order is
 * built. Its stream form is the base order data followed by that GUID as an unsigned 64-bit
 * integer, which Unpack reads back into the property.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Destroys a city of the empire (a razed city once its units have left).
/// </summary>
public class OrderDestroyCity : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderDestroyCity";

	public OrderDestroyCity(int empireIndex, GameEntityGUID cityGuid)
		: base(empireIndex)
	{
		this.CityGuid = cityGuid;
	}

	[Order.Flow(Order.Control.Immutable)]
	public GameEntityGUID CityGuid { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderDestroyCity.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.CityGuid);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityGuid = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}", this.CityGuid);
	}
}
