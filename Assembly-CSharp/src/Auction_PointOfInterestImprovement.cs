using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Auction of the improvements built on the points of interest of the empire's city regions: a sale destroys one
/// improvement, scored by the population of the region's city.
/// </summary>
public class Auction_PointOfInterestImprovement : Auction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		for (int i = 0; i < departmentOfTheInterior.Cities.Count; i++)
		{
			City city = departmentOfTheInterior.Cities[i];
			if (city.Region == null || city.Region.PointOfInterests == null)
			{
				continue;
			}
			float score = city.GetPropertyValue(SimulationProperties.Population);
			foreach (PointOfInterest pointOfInterest in city.Region.PointOfInterests)
			{
				if (pointOfInterest.PointOfInterestImprovement != null)
				{
					this.AuctionItems.Add(new AuctionItem_GameEntity(pointOfInterest.GUID, score, pointOfInterest.PointOfInterestImprovement.Name, city.LocalizedName));
				}
			}
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		item.AddInstruction(ref instructions, AuctionInstruction.AuctionType.Improvement, AuctionInstruction.AuctionAction.Destroy);
		return new OrderDestroyPointOfInterestImprovement(empire.Index, item.GUID);
	}
}
