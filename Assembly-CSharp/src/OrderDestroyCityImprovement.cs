/*
 * Order to destroy one city improvement, named only by its GUID, which is set at construction.
 * Pack writes the base order data and then the GUID as an unsigned 64-bit integer, and Unpack must
 * read them in that same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Destroys an improvement of one of the empire's cities.
/// </summary>
public class OrderDestroyCityImprovement : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderDestroyCityImprovement";

	public OrderDestroyCityImprovement(int empireIndex, GameEntityGUID cityImprovementGUID)
		: base(empireIndex)
	{
		this.CityImprovementGUID = cityImprovementGUID;
	}

	[Order.Flow(Order.Control.Immutable)]
	public GameEntityGUID CityImprovementGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderDestroyCityImprovement.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The cast gives the 64-bit form that ReadUInt64 reads back.
		writer.Write((ulong)this.CityImprovementGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityImprovementGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city improvement guid: {0:X8}", this.CityImprovementGUID);
	}
}
