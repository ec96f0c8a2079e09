/*
 * A game event that gives an empire a list of auction instructions, each saying which item to
 * sell, destroy or move, how many, and under which parent.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventBailiffReport : GameEvent
{
    public static Cyrotor.StaticString Name = "EventBailiffReport";

    public EventBailiffReport(Cyrotor.Unity.Game.Empire empire, List<AuctionInstruction> instructions)
        : base(empire, Name)
    {
        AuctionInstructions = instructions;
    }

    public List<AuctionInstruction> AuctionInstructions { get; private set; }
}

/// <summary>
/// Pairs an action with an item name, quantity and parent name; Priority holds the kind of item as
/// an AuctionType.
/// </summary>
public class AuctionInstruction
{
    public enum AuctionAction
    {
        Sell,
        Destroy,
        Move
    }

    public enum AuctionType
    {
        Unit,
        Hero,
        Improvement,
        Resource,
        Booster,
        Population,
        City
    }

    public AuctionInstruction(AuctionInstruction.AuctionType priority, AuctionInstruction.AuctionAction action, string itemName, int quantity, string parentName)
    {
        Action = action;
        Priority = priority;
        ItemName = itemName;
        Parent = parentName;
        Quantity = quantity;
    }

    /// <summary>
    /// Leaves every property at its default: Sell, Unit, a quantity of zero and null names.
    /// </summary>
    public AuctionInstruction() { }


    public AuctionAction Action { get; set; }

    public string ItemName { get; set; }

    public string Parent { get; set; }

    public AuctionType Priority { get; set; }

    public int Quantity { get; set; }
}
