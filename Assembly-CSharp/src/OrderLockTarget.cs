/*
 * Carries a request to lock or unlock one entity onto a target, identified by the entity GUID and
 * the target GUID, under the DepartmentOfTransportation/OrderLockTarget path.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderLockTarget : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfTransportation/OrderLockTarget");

	/// <summary>
	/// Locked is stored as given; the AI lock action always passes true.
	/// </summary>
	public OrderLockTarget(int empireIndex, GameEntityGUID guid, GameEntityGUID targetGuid, bool locked) : base(empireIndex)
	{
		this.GameEntityGUID = guid;
		this.TargetGameEntityGUID = targetGuid;
		this.Locked = locked;
	}

	public override StaticString Path
	{
		get
		{
			return OrderLockTarget.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Persistent | Order.Control.Deductible)]
	public GameEntityGUID GameEntityGUID { get; set; }

	[Order.Flow(Order.Control.Persistent | Order.Control.Deductible)]
	public GameEntityGUID TargetGameEntityGUID { get; set; }

	[Order.Flow(Order.Control.Persistent | Order.Control.Deductible)]
	public bool Locked { get; set; }

	/// <summary>
	/// Unpack reads the fields back in exactly this order, the GUIDs as 64-bit integers and then
	/// the flag, so the two methods must change together.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GameEntityGUID);
		writer.Write(this.TargetGameEntityGUID);
		writer.Write(this.Locked);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GameEntityGUID = reader.ReadUInt64();
		this.TargetGameEntityGUID = reader.ReadUInt64();
		this.Locked = reader.ReadBoolean();
	}
}
