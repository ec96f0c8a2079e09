/*
 * An order that moves one of the empire's cities to the empire at NewOwnerIndex. It carries the
 * city's GUID and the new owner's index, packed in that order after the base order's fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Gives a city of the empire to another empire.
/// </summary>
public class OrderSwapCityOwner : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderSwapCityOwner";

	public OrderSwapCityOwner(int empireIndex, GameEntityGUID cityGuid, int newOwnerIndex)
		: base(empireIndex)
	{
		this.CityGuid = cityGuid;
		this.NewOwnerIndex = newOwnerIndex;
	}

	[Order.Flow(Order.Control.Immutable)]
	public GameEntityGUID CityGuid { get; set; }

	[Order.Flow(Order.Control.Immutable)]
	public int NewOwnerIndex { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderSwapCityOwner.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.CityGuid);
		// The index is written as a 32-bit int after the 64-bit GUID. Unpack reads the GUID, then
		// the int, so both sides must keep this order.
		writer.Write(this.NewOwnerIndex);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CityGuid = reader.ReadUInt64();
		this.NewOwnerIndex = reader.ReadInt32();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", city guid: {0:X8}, new owner index: {1}", this.CityGuid, this.NewOwnerIndex);
	}
}
