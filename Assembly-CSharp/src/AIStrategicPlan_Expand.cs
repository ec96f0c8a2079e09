/*
 * Expansion plan that watches the empire's city count and hands control to the Enhance plan each
 * time the count rises. The last seen count is seeded in Initialize, compared on every Run and
 * saved in XML as LastNumberOfCity.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class AIStrategicPlan_Expand : AIStrategicPlan
{
	public AIStrategicPlan_Expand()
		: base()
	{
        this.Name = "Expand";
	}

    public override void Initialize(AILayer_Strategy strategy, AIEntity_Empire aiEmpire, AIStrategicPlanDefinition definition)
    {
        base.Initialize(strategy, aiEmpire, definition);
        DepartmentOfTheInterior agency = this.aiEmpire.Empire.GetAgency<DepartmentOfTheInterior>();
        // Seeds the count only while it is still zero, so a nonzero value already held is kept.
        if (agency != null && this.lastNumberOfCity == 0)
        {
            this.lastNumberOfCity = agency.Cities.Count;
        }
    }

    public override void Run()
    {
        base.Run();
        if (this.IsNewColonization())
        {
            // Passes itself as the argument of the state change.
            this.layerStrategy.PostStateChange(typeof(AIStrategicPlan_Enhance), new object[]
            {
                this
            });
        }
    }

    public override void ReadXml(XmlReader reader)
    {
        this.lastNumberOfCity = reader.GetAttribute<int>("LastNumberOfCity");
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<int>("LastNumberOfCity", this.lastNumberOfCity);
        base.WriteXml(writer);
    }

    private bool IsNewColonization()
    {
        int cityCount = this.lastNumberOfCity;
        DepartmentOfTheInterior agency = this.aiEmpire.Empire.GetAgency<DepartmentOfTheInterior>();
        if (agency != null)
        {
            cityCount = agency.Cities.Count;
        }
        // Only a rise counts, and the stored count never goes down. With 3 stored and 2 cities
        // now, it returns false and keeps 3, so regaining a third city later is not treated as
        // new.
        if (this.lastNumberOfCity < cityCount)
        {
            this.lastNumberOfCity = cityCount;
            return true;
        }
        return false;
    }

    private int lastNumberOfCity;
}
