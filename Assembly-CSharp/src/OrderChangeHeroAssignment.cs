using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Assigns a hero of the empire to a city or an army (the GUID of the garrison), or takes it out of its garrison when
/// the assignment is GameEntityGUID.Zero.
/// </summary>
public class OrderChangeHeroAssignment : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderChangeHeroAssignment";

	public OrderChangeHeroAssignment(int empireIndex, GameEntityGUID heroGuid, GameEntityGUID assignmentGuid) : base(empireIndex)
	{
		this.HeroGuid = heroGuid;
		this.AssignmentGUID = assignmentGuid;
	}

	[Order.Flow(Order.Control.Cancellable)]
	public GameEntityGUID HeroGuid { get; private set; }

	[Order.Flow(Order.Control.Cancellable)]
	public GameEntityGUID AssignmentGUID { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeHeroAssignment.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.HeroGuid);
		writer.Write(this.AssignmentGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HeroGuid = reader.ReadUInt64();
		this.AssignmentGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", hero: {0}, assignment: {1}", this.HeroGuid, this.AssignmentGUID);
	}
}
