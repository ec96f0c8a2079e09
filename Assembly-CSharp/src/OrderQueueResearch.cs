using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// An order to queue a technology in the empire's research; the server gives the research its GUID. The queue that
/// OrderCancelResearch empties is filled by it.
/// </summary>
public class OrderQueueResearch : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfScience/OrderQueueResearch");

	public OrderQueueResearch(int empireIndex, DepartmentOfScience.ConstructibleElement constructibleElement) : base(empireIndex)
	{
		this.ConstructibleElementName = constructibleElement.Name;
		this.ConstructionGameEntityGUID = GameEntityGUID.Zero;
	}

	[Order.Flow(Order.Control.User)]
	public StaticString ConstructibleElementName { get; private set; }

	[Order.Flow(Order.Control.Authority)]
	public GameEntityGUID ConstructionGameEntityGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderQueueResearch.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ConstructibleElementName);
		writer.Write((ulong)this.ConstructionGameEntityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ConstructibleElementName = reader.ReadString();
		this.ConstructionGameEntityGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
