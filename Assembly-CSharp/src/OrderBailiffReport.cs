/*
 * Server order that carries a seizure's report, the list of auction instructions built while
 * selling. Pack writes the count, then each instruction's action, type, quantity, item name and
 * parent. Unpack reads them back in exactly that order into a new list, so the two methods must
 * always change together.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

public class OrderBailiffReport : Order
{
    public new static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderBailiffReport";

    public OrderBailiffReport(int empireIndex, List<AuctionInstruction> auctionInstructions) : base(empireIndex)
    {
        this.AuctionInstructions = auctionInstructions;
    }

    public override StaticString Path
    {
        get
        {
            return AuthenticationPath;
        }
    }

    public List<AuctionInstruction> AuctionInstructions { get; set; }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.AuctionInstructions.Count);
        for (int i = 0; i < this.AuctionInstructions.Count; i++)
        {
            writer.Write((int)this.AuctionInstructions[i].Action);
            writer.Write((int)this.AuctionInstructions[i].Priority);
            writer.Write(this.AuctionInstructions[i].Quantity);
            // BinaryWriter rejects null strings, so ItemName and Parent must both be set; the
            // auctions create their instructions with an empty Parent.
            writer.Write(this.AuctionInstructions[i].ItemName);
            writer.Write(this.AuctionInstructions[i].Parent);
        }
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        int instructionCount = reader.ReadInt32();
        AuctionInstructions = new List<AuctionInstruction>();
        for (int i = 0; i < instructionCount; i++)
        {
            AuctionInstruction instruction = new AuctionInstruction();
            instruction.Action = (AuctionInstruction.AuctionAction)reader.ReadInt32();
            instruction.Priority = (AuctionInstruction.AuctionType)reader.ReadInt32();
            instruction.Quantity = reader.ReadInt32();
            instruction.ItemName = reader.ReadString();
            instruction.Parent = reader.ReadString();
            AuctionInstructions.Add(instruction);
        }
    }
}
