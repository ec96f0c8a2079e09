/*
 * Carries an empire index and a resource name in a replicated Order under
 * "GameServer/OrderSelectAffinityStrategicResource", and also passes the empire index to the base
 * Order constructor. Pack writes the name and then the index after the base fields. Unpack reads
 * them back in the same order.
 */
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSelectAffinityStrategicResource : Order
{
    public OrderSelectAffinityStrategicResource(int empireIndex, string resourceName) : base(empireIndex)
    {
        this.ResourceName = resourceName;
        // The index is also kept in this class's own EmpireIndex property, which is the one Pack
        // and ToString read.
        this.EmpireIndex = empireIndex;
    }

    public static global::Cyrotor.StaticString AuthenticationPath = new global::Cyrotor.StaticString("GameServer/OrderSelectAffinityStrategicResource");
    public static global::Cyrotor.StaticString AffinityResourceChosenDescriptor = new global::Cyrotor.StaticString("AffinityResourceChosen");

    public override global::Cyrotor.StaticString Path
    {
        get
        {
            return OrderSelectAffinityStrategicResource.AuthenticationPath;
        }
    }

    [Order.Flow(Order.Control.Replication)]
    public string ResourceName { get; set; }

    [Order.Flow(Order.Control.Replication)]
    public int EmpireIndex { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // BinaryWriter.Write throws on a null string, so ResourceName must be set before packing.
        writer.Write(this.ResourceName);
        writer.Write(this.EmpireIndex);
    }

    public override string ToString()
    {
        // Only the empire index is added to the base description.
        return base.ToString() + string.Format(", empire: {0}", this.EmpireIndex);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.ResourceName = reader.ReadString();
        this.EmpireIndex = reader.ReadInt32();
    }
}
