using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Pays the costs of a booster and activates it on the empire, or on the city named by TargetGUID for a booster that
/// targets cities; the server gives the booster its GUID when none is given.
/// </summary>
public class OrderBuyoutAndActivateBooster : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfPlanificationAndDevelopment/OrderBuyoutAndActivateBooster";

	public OrderBuyoutAndActivateBooster(int empireIndex, StaticString boosterDefinitionName, ulong boosterGameEntityGUID)
		: base(empireIndex)
	{
		this.BoosterDefinitionName = boosterDefinitionName;
		this.BoosterGameEntityGUID = boosterGameEntityGUID;
	}

	[Order.Flow(Order.Control.Immutable)]
	public StaticString BoosterDefinitionName { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public ulong BoosterGameEntityGUID { get; set; }

	public override StaticString Path
	{
		get
		{
			return OrderBuyoutAndActivateBooster.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Immutable)]
	public ulong TargetGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((this.BoosterDefinitionName == null) ? string.Empty : this.BoosterDefinitionName.ToString());
		writer.Write(this.BoosterGameEntityGUID);
		writer.Write(this.TargetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.BoosterDefinitionName = reader.ReadString();
		this.BoosterGameEntityGUID = reader.ReadUInt64();
		this.TargetGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return base.ToString() + string.Format(", booster: {0}, booster guid: {1:X8}, target guid: {2:X8}", this.BoosterDefinitionName, this.BoosterGameEntityGUID, this.TargetGUID);
	}
}
