using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Auction of the standard units of the empire's armies: a sale sells one unit on the market, scored by its level.
/// </summary>
public class Auction_Unit : Auction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		for (int i = 0; i < departmentOfDefense.Armies.Count; i++)
		{
			Army army = departmentOfDefense.Armies[i];
			for (int j = 0; j < army.StandardUnits.Count; j++)
			{
				Unit unit = army.StandardUnits[j];
				this.AuctionItems.Add(new AuctionItem_GameEntity(unit.GUID, unit.GetPropertyValue(SimulationProperties.Level), unit.UnitDesign.Name, army.LocalizedName));
			}
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		item.AddInstruction(ref instructions, AuctionInstruction.AuctionType.Unit, AuctionInstruction.AuctionAction.Sell);
		return new OrderSelloutTradableUnits(empire.Index, new GameEntityGUID[]
		{
			item.GUID
		});
	}
}
