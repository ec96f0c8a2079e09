/*
 * Contract for an empire auction with separate gather, sort and sell-next steps. SellNext returns
 * one Order and can add to a list of AuctionInstructions. Properties set the sort direction,
 * priority, sale count and score limits.
 */
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public interface IAuction
{
    bool DescendantSort { get; set; }

    float MaximumNumberOfSale { get; set; }

    float MaximumScoreToSale { get; set; }

    int Priority { get; set; }

    int SalableItemCount { get; }

    void GatherAuctionItems(Empire empire);

    Order SellNext(Empire empire, ref List<AuctionInstruction> instructions);

    void SortAuctionItems();
}
