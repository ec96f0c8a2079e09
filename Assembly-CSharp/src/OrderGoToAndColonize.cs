/*
 * Go-to order built from a world path's destination that also carries an army action name, which
 * is appended as a string after the base go-to fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderGoToAndColonize : OrderGoTo
{
	public static StaticString AuthenticationPath = "DepartmentOfTransportation/OrderGoToAndColonize";

	[Order.Flow(Order.Control.Locked)]
	public StaticString ArmyActionName { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderGoToAndColonize.AuthenticationPath;
		}
	}

	/// <summary>
	/// Only the path's destination is passed to the base, and a null worldPath throws
	/// NullReferenceException before the body runs.
	/// </summary>
	public OrderGoToAndColonize(int empireIndex, GameEntityGUID armyGuid, StaticString armyActionName, WorldPath worldPath) : base(empireIndex, armyGuid, worldPath.Destination)
	{
		this.ArmyActionName = armyActionName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ArmyActionName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// The string read back is converted to a StaticString on assignment, mirroring the
		// ToString call in Pack.
		this.ArmyActionName = reader.ReadString();
	}
}
