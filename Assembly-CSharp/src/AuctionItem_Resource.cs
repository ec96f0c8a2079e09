/*
 * Auction item for one stack of a tradable resource: which resource it is, its ranking score and
 * the amount one sale sells, built during Auction_Resource's gathering.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public partial class AuctionItem_Resource : IAuctionItem
{
    public AuctionItem_Resource(ResourceDefinition resourceDefinition, float score, float salableAmount)
    {
        this.ResourceDefinition = resourceDefinition;
        this.Score = score;
        this.SalableAmount = salableAmount;
    }
    public float SalableAmount { get; set; }

    public ResourceDefinition ResourceDefinition { get; set; }

    /// <summary>
    /// A stack is sold whole in one sale.
    /// </summary>
    public bool NeedToBeRemoved
    {
        get
        {
            return true;
        }
    }

    public float Score { get; private set; }

    public int CompareTo(IAuctionItem item)
    {
        return this.Score.CompareTo(item.Score);
    }
}
