using Cyrotor.Endless.Fantasy;
using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Auction of the boosters in the empire's vault: a sale sells one booster on the market, scored by how many of
/// the same booster the vault holds.
/// </summary>
public class Auction_Booster : Auction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		List<VaultItem> vaultItems = empire.GetAgency<DepartmentOfEducation>().GetVaultItems<BoosterDefinition>();
		for (int i = 0; i < vaultItems.Count; i++)
		{
			string boosterName = vaultItems[i].Constructible.Name;
			int count = vaultItems.FindAll((VaultItem match) => match.Constructible.Name == boosterName).Count;
			this.AuctionItems.Add(new AuctionItem_GameEntity(vaultItems[i].GUID, count, boosterName, string.Empty));
		}
	}

	protected override Order SellOne(Empire empire, AuctionItem_GameEntity item, ref List<AuctionInstruction> instructions)
	{
		item.AddInstruction(ref instructions, AuctionInstruction.AuctionType.Booster, AuctionInstruction.AuctionAction.Sell);
		return new OrderSelloutTradableBooster(empire.Index, item.Name, new GameEntityGUID[]
		{
			item.GUID
		});
	}
}
