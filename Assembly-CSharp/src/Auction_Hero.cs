using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Auction of the empire's heroes: a sale sells one hero on the market, scored by its level.
/// </summary>
public class Auction_Hero : Auction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfEducation departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
		for (int i = 0; i < departmentOfEducation.Heroes.Count; i++)
		{
			Unit hero = departmentOfEducation.Heroes[i];
			this.AuctionItems.Add(new AuctionItem_GameEntity(hero.GUID, hero.GetPropertyValue(SimulationProperties.Level), hero.UnitDesign.Name, string.Empty));
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		item.AddInstruction(ref instructions, AuctionInstruction.AuctionType.Hero, AuctionInstruction.AuctionAction.Sell);
		return new OrderSelloutTradableHero(empire.Index, item.GUID);
	}
}
