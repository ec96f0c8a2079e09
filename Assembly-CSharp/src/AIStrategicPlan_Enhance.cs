/*
 * Growth plan that switches back to Expand once the empire's cities average more than 4 population
 * each.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class AIStrategicPlan_Enhance : AIStrategicPlan
{
	public AIStrategicPlan_Enhance()
			: base()
	{
        this.Name = "Enhance";	
	}

	public override void Run()
	{
        base.Run();
        if (this.IsEnoughPopulation())
        {
            this.layerStrategy.PostStateChange(typeof(AIStrategicPlan_Expand), new object[]
            {
                this
            });
        }
	}

    private bool IsEnoughPopulation()
    {
        DepartmentOfTheInterior agency = this.aiEmpire.Empire.GetAgency<DepartmentOfTheInterior>();
        if (agency != null)
        {
            float totalPopulation = 0f;
            for (int i = 0; i < agency.Cities.Count; i++)
            {
                totalPopulation += agency.Cities[i].GetPropertyValue(SimulationProperties.Population);
            }
            // Three cities at 4, 5 and 4 give 13 / 3 ≈ 4.33, which triggers the switch. With no
            // cities, 0 / 0 is NaN and the comparison is false.
            return totalPopulation / (float)agency.Cities.Count > 4f;
        }
        return false;
    }
}
