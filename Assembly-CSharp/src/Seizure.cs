/*
 * Runs one seizure, a prioritised set of auctions that sell empire assets while money is short.
 * Execute is a coroutine: it sorts the auctions, has each gather and sort its items, then posts
 * one sale order at a time through the server player controller. After each post it waits frame by
 * frame until the SaleDone callback clears the pending ticket. Execute and that callback share
 * currentTicket and successfulSaleCount, so only one sale is in flight at a time. Selling stops
 * once stock plus net income is no longer negative, or when a full pass over all auctions posts
 * nothing.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;

public class Seizure : IDatatableElement
{
    /// <summary>
    /// Set by PostOrder and cleared by SaleDone; while it is non-null, Execute keeps waiting for
    /// the server.
    /// </summary>
    private Ticket currentTicket = null;
    /// <summary>
    /// Counts processed sales for the current auction only; it is reset before each auction and
    /// compared with that auction's MaximumNumberOfSale.
    /// </summary>
    private int successfulSaleCount = 0;

    [XmlIgnore]
    public StaticString Name { get; set; }

    [XmlElement(ElementName = "Auction_City", Type = typeof(Auction_City))]
    [XmlElement(ElementName = "Auction_CityImprovement", Type = typeof(Auction_CityImprovement))]
    [XmlElement(ElementName = "Auction_Resource", Type = typeof(Auction_Resource))]
    [XmlElement(ElementName = "Auction_Hero", Type = typeof(Auction_Hero))]
    [XmlElement(ElementName = "Auction_Booster", Type = typeof(Auction_Booster))]
    [XmlElement(ElementName = "Auction_Population", Type = typeof(Auction_Population))]
    [XmlElement(ElementName = "Auction_PointOfInterestImprovement", Type = typeof(Auction_PointOfInterestImprovement))]
    [XmlElement(ElementName = "Auction_Unit", Type = typeof(Auction_Unit))]
    // The IAuctions.
    public IAuction[] Auctions { get; set; }

    [XmlAttribute]
    public int Priority { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = value;
        }
    }

    public IEnumerator Execute(Empire empire, List<AuctionInstruction> auctionInstructions)
    {
        // Auctions run in ascending Priority order, and the sort reorders the array itself.
        Array.Sort<IAuction>(this.Auctions, (IAuction left, IAuction right) => left.Priority.CompareTo(right.Priority));

        DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
        for (int i = 0; i < this.Auctions.Length; i++)
        {
            this.Auctions[i].GatherAuctionItems(empire);
            this.Auctions[i].SortAuctionItems();
        }

        IGameService gameService = Services.GetService<IGameService>();
        IPlayerControllerRepositoryControl playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
        //We need to post these orders server side.
        PlayerController serverPlayerController = playerControllerRepository.GetPlayerControllerById("server");
        empire.Refresh(true);
        bool hasSoldSomething = true;
        // A pass that posts no order ends the loop even if money is still short.
        while (this.NeedSale(treasury) == true && hasSoldSomething)
        {
            hasSoldSomething = false;
            for (int i = 0; i < this.Auctions.Length; i++)
            {
                this.successfulSaleCount = 0;
                // A MaximumNumberOfSale of zero or less means no cap. With a cap of 2, this
                // auction stops after two processed sales; rejected orders don't count toward the
                // cap.
                while ((Auctions[i].MaximumNumberOfSale <= 0 || Auctions[i].MaximumNumberOfSale > this.successfulSaleCount) && Auctions[i].SalableItemCount > 0)
                {
                    // This check runs before every sale, so the whole seizure ends as soon as the
                    // shortfall is covered and later auctions sell nothing.
                    if (!this.NeedSale(treasury))
                        yield break;
                    Cyrotor.Unity.Game.Orders.Order order = Auctions[i].SellNext(empire, ref auctionInstructions);

                    if (order == null)
                        continue;
                    serverPlayerController.PostOrder(order, out this.currentTicket, new EventHandler<TicketRaisedEventArgs>(this.SaleDone));
                    while (this.currentTicket != null)
                    {
                        // Waits one frame at a time for the server's answer before moving on to
                        // the next sale.
                        yield return null;
                    }
                    hasSoldSomething = true;
                    // Refreshing here lets NeedSale and the next SellNext see the effect of this
                    // sale.
                    empire.Refresh(true);
                }
            }
        }
    }

    private bool NeedSale(DepartmentOfTheTreasury treasury)
    {
        float resourceStockValue = 0f;
        float resourceNetValue = 0f;
        if (!treasury.TryGetResourceStockValue(treasury.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, out resourceStockValue, true))
        {
            resourceStockValue = 0f;
        }
        if (!treasury.TryGetNetResourceValue(treasury.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, out resourceNetValue, true))
        {
            resourceNetValue = 0f;
        }
        // Example: stock 50 with net -80 gives -30, so a sale is needed; stock 100 with net -80
        // gives 20, so none is. A value that can't be read counts as 0.
        return (resourceNetValue + resourceStockValue < 0f);
    }

    private void SaleDone(object sender, TicketRaisedEventArgs e)
    {
        // Only processed orders count toward the cap, but the ticket is cleared in every case so
        // that Execute's wait always ends.
        if (e.Result == PostOrderResponse.Processed)
        {
            this.successfulSaleCount++;
        }
        this.currentTicket = null;
    }
}
