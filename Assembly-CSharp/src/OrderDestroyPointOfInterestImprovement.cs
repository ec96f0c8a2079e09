/*
 * Order to destroy the improvement on one point of interest, which is named only by its GUID and
 * fixed at construction. Its stream form is the base order data followed by that GUID as an
 * unsigned 64-bit integer.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Destroys the improvement built on a point of interest.
/// </summary>
public class OrderDestroyPointOfInterestImprovement : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderDestroyPointOfInterestImprovement";

	public OrderDestroyPointOfInterestImprovement(int empireIndex, GameEntityGUID pointOfInterestGUID)
		: base(empireIndex)
	{
		this.PointOfInterestGUID = pointOfInterestGUID;
	}

	[Order.Flow(Order.Control.Immutable)]
	public GameEntityGUID PointOfInterestGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderDestroyPointOfInterestImprovement.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.PointOfInterestGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Reads the GUID from the place Pack wrote it, right after the base data.
		this.PointOfInterestGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", point of interest guid: {0:X8}", this.PointOfInterestGUID);
	}
}
