/*
 * Runs an AI empire's opening strategic plan. After the base plan runs on each call, it asks the
 * strategy layer to switch to the Enhance plan, passing itself, once the empire holds more than
 * one city.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Framework;


public class AIStrategicPlan_Start : AIStrategicPlan
{
	/// <summary>
	/// Set the first time more than one city is seen. The switch is then posted at most once per
	/// instance, even though the city count stays above one.
	/// </summary>
	private bool firstColonization;

	public AIStrategicPlan_Start()
	{
		this.Name = "Start";
	}

	public override void Run()
	{
		base.Run();
		if (this.IsSecondColonization())
		{
			this.layerStrategy.PostStateChange(typeof(AIStrategicPlan_Enhance), new object[]
			{
				this
			});
		}
	}

	private bool IsSecondColonization()
	{
		// With no interior agency the count stays 0, so no switch happens.
		int cityCount = 0;
		DepartmentOfTheInterior agency = this.aiEmpire.Empire.GetAgency<DepartmentOfTheInterior>();
		if (agency != null)
		{
			cityCount = agency.Cities.Count;
		}
		if (!this.firstColonization && cityCount > 1)
		{
			this.firstColonization = true;
			return true;
		}
		return false;
	}
}
