/*
 * Sells tradable resources from the empire's stock, but only when the empire can trade resources
 * and boosters. Gathering cuts each eligible resource's stock into stacks of at most ten, each
 * scored by resource kind plus how full the stack is. SellOne turns one stack into a sell-out
 * order and adds its amount to that resource's report line. Luxury resources are always eligible;
 * strategic ones are eligible only when the AllowStrategicSale attribute is set.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

public class Auction_Resource : Auction<AuctionItem_Resource>
{
    [XmlAttribute]
    public bool AllowStrategicSale { get; set; }

    public override void GatherAuctionItems(Empire empire)
    {
        base.GatherAuctionItems(empire);
        DepartmentOfScience agency = empire.GetAgency<DepartmentOfScience>();
        if (!agency.CanTradeResourcesAndBoosters())
        {
            return;
        }
        DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();

        IDatabase<ResourceDefinition> database = Databases.GetDatabase<ResourceDefinition>(false);
        // Example: a stock of 25 becomes stacks of 10, 10 and 5, scored base + 1, base + 1 and
        // base + 0.5.
        float stackSize = 10f;
        foreach (ResourceDefinition item in database)
        {
            if (!this.CanSellResource(item))
            {
                continue;
            }
            float resourceStockValue = 0f;
            // A resource whose stock can't be read, or whose stock is zero, produces no items.
            if (!departmentOfTheTreasury.TryGetResourceStockValue(empire, item.Name, out resourceStockValue, true))
            {
                continue;
            }
            if (resourceStockValue == 0f)
            {
                continue;
            }

            float baseScore = this.ResourceScore(item);
            while (resourceStockValue > 0f)
            {
                float stackAmount = Mathf.Min(stackSize, resourceStockValue);
                // The stack is subtracted before the item is built, so the loop always ends and
                // the last stack holds the remainder.
                resourceStockValue -= stackAmount;
                this.AuctionItems.Add(new AuctionItem_Resource(item, baseScore + stackAmount / stackSize, stackAmount));
            }
        }
    }

    protected override Cyrotor.Unity.Game.Orders.Order SellOne(Empire empire, AuctionItem_Resource item, ref List<AuctionInstruction> instructions)
    {
        AuctionInstruction auctionInstruction = instructions.Find(delegate(AuctionInstruction match)
        {
            // The match uses the resource name alone, not the auction type.
            return (StaticString)match.ItemName == item.ResourceDefinition.Name;
        });
        if (auctionInstruction == null)
        {
            auctionInstruction = new AuctionInstruction(AuctionInstruction.AuctionType.Resource, AuctionInstruction.AuctionAction.Sell, item.ResourceDefinition.Name, 0, string.Empty);
            instructions.Add(auctionInstruction);
        }
        // The report floors fractional amounts: selling 5.5 counts as 5 here, while the order
        // still carries the full 5.5.
        auctionInstruction.Quantity += Mathf.FloorToInt(item.SalableAmount);
        return new OrderSelloutTradableResource(empire.Index, item.ResourceDefinition.Name, item.SalableAmount);
    }

    private bool CanSellResource(ResourceDefinition resourceDefinition)
    {
        return resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury || (AllowStrategicSale && resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic);
    }

    private float ResourceScore(ResourceDefinition resourceDefinition)
    {
        if (resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
        {
            // Strategic stacks score in (1, 2] and luxury stacks in (0, 1], so every strategic
            // stack scores above every luxury stack.
            return 1f;
        }
        return 0f;
    }
}
