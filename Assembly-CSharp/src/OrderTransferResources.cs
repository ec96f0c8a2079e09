/*
 * Carries an order under the treasury path to transfer an amount of a named resource for an empire
 * whose index goes to the base Order. A null or empty resource name is rejected when the order is
 * built. Pack writes the amount as a float and then the name, and Unpack reads them back in that
 * order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderTransferResources : Order
{
    public static StaticString AuthenticationPath = (StaticString)"DepartmentOfTheTreasury/OrderTransferResources";

    [Flow(Control.Client)]
    public float Amount { get; set; }

    public override StaticString Path { get { return OrderTransferResources.AuthenticationPath; } }

    [Flow(Control.Client)]
    public string ResourceName { get; set; }

    public OrderTransferResources(int empireIndex, string resourceName, float amount)
        : base(empireIndex)
    {
        if (String.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException("resourceName");
        }
        this.ResourceName = resourceName;
        // The amount is stored without any range check, so zero or negative values pass through
        // unchanged.
        this.Amount = amount;
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.Amount);
        writer.Write(this.ResourceName);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        // The read order mirrors Pack, with the Single read before the string.
        this.Amount = reader.ReadSingle();
        this.ResourceName = reader.ReadString();
    }
}
