/*
 * Represents a money reward of a fixed Quantity that, when allocated, is transferred to an
 * empire's treasury as EmpireMoney. It is stored as a Quantity element in XML and as a single
 * Int32 in binary.
 */
using System;
using Cyrotor.Xml;

public class DroppableDust : Droppable, IDroppableWithRewardAllocation
{
    public DroppableDust()
    {
    }
    void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }
        // An empire without a treasury agency receives nothing, and no error is raised.
        var department = empire.GetAgency<DepartmentOfTheTreasury>();
        if (department != null)
        {
            department.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, this.Quantity);
        }
    }
    public override void ReadXml(XmlReader reader)
    {
        // Consumes the enclosing start element before reading Quantity, while WriteXml writes only
        // the Quantity element.
        reader.ReadStartElement();
        this.Quantity = reader.ReadElementString<int>("Quantity");
    }
    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteElementString<int>("Quantity", this.Quantity);
    }
    [System.Xml.Serialization.XmlAttribute]
    public int Quantity { get; set; }
    public override void Deserialize(System.IO.BinaryReader reader)
    {
        this.Quantity = reader.ReadInt32();
    }
    public override void Serialize(System.IO.BinaryWriter writer)
    {
        writer.Write(this.Quantity);
    }
    public override string ToString()
    {
        return string.Format("Droppable Dust (Quantity: {0})", this.Quantity);
    }
}
