/*
 * Every improvement of every city becomes one item; the base auction sorts them and sells from the
 * front, so with an ascending sort the improvements of the least populated city come first. Each
 * sale adds an Improvement Destroy line to the report and returns a destroy order for that
 * improvement's GUID.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Auction of the improvements built in the empire's cities: a sale destroys one improvement, scored by its city's
/// population.
/// </summary>
public class Auction_CityImprovement : Auction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		for (int i = 0; i < departmentOfTheInterior.Cities.Count; i++)
		{
			City city = departmentOfTheInterior.Cities[i];
			// Read once per city, so all improvements of a city share one score.
			float score = city.GetPropertyValue(SimulationProperties.Population);
			for (int j = 0; j < city.CityImprovements.Count; j++)
			{
				CityImprovement cityImprovement = city.CityImprovements[j];
				// The city name as parent splits the report: same-named improvements in different
				// cities get separate lines.
				this.AuctionItems.Add(new AuctionItem_GameEntity(cityImprovement.GUID, score, cityImprovement.CityImprovementDefinition.Name, city.LocalizedName));
			}
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		item.AddInstruction(ref instructions, AuctionInstruction.AuctionType.Improvement, AuctionInstruction.AuctionAction.Destroy);
		return new OrderDestroyCityImprovement(empire.Index, item.GUID);
	}
}
