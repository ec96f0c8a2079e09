using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Auction of the empire's cities, the last resort of a seizure: a sale razes one city, the least populated first
/// unless the sort is descending.
/// </summary>
public class Auction_City : Auction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		for (int i = 0; i < departmentOfTheInterior.Cities.Count; i++)
		{
			City city = departmentOfTheInterior.Cities[i];
			this.AuctionItems.Add(new AuctionItem_GameEntity(city.GUID, city.GetPropertyValue(SimulationProperties.Population), city.LocalizedName, string.Empty));
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		item.AddInstruction(ref instructions, AuctionInstruction.AuctionType.City, AuctionInstruction.AuctionAction.Destroy);
		return new OrderDestroyCity(empire.Index, item.GUID);
	}
}
