/*
 * A garrison for a minor empire whose GUID is fixed at construction and saved as an attribute
 * ahead of the base data. Its slot limit comes from a public field that defaults to int.MaxValue.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml.Serialization;

public class MinorEmpireGarrison : Garrison
{
    private GameEntityGUID guid;

    /// <summary>
    /// MaximumUnitSlot returns this field.
    /// </summary>
    public int MaximumNumberOfUnitsInGarrison = int.MaxValue;

    public MinorEmpireGarrison(GameEntityGUID guid) : this("MinorEmpireGarrison#" + guid.ToString(), guid)
    {
    }

    protected MinorEmpireGarrison(string name, GameEntityGUID guid) : base(name)
    {
        this.guid = guid;
        // MaximumUnitSlot below does not read this property; it returns
        // MaximumNumberOfUnitsInGarrison.
        base.SetPropertyBaseValue<float>(SimulationProperties.MaximumUnitSlotCount, 1000f);
    }

    public override void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        this.guid = (GameEntityGUID)reader.GetAttribute<ulong>("GUID");
        base.ReadXml(reader);
    }

    public override void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString<GameEntityGUID>("GUID", this.GUID);
        base.WriteXml(writer);
    }

    public override GameEntityGUID GUID
    {
        get 
        {
            return this.guid;
        }
    }

    public override int MaximumUnitSlot
    {
        get 
        {
            return this.MaximumNumberOfUnitsInGarrison;
        }
    }
}
