/*
 * Construction cost expressed in population, tied to the CityGrowth resource and serialized as one
 * float, as XML text and in binary form.
 */
using System.IO;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Simulation;

public class PopulationConstructionCost : IBinarySerializable, IConstructionCost
{
	public PopulationConstructionCost()
	{}

	public PopulationConstructionCost(float populationValue)
	{
		PopulationValue = populationValue;
	}

	[XmlIgnore]
	public bool Instant
	{
		get
		{
			return false;
		}
	}

	[XmlIgnore]
	public bool InstantOnCompletion
	{
		get
		{
			return true;
		}
	}

	[XmlIgnore]
	public StaticString ResourceName
	{
		get
		{
			return DepartmentOfTheTreasury.Resources.CityGrowth;
		}
	}

	[XmlText]
	public float PopulationValue
	{
		get;
		set;
	}

	public IConstructionCost Clone()
	{
		return new PopulationConstructionCost(PopulationValue);
	}

	/// <summary>
	/// Without a simulation object the cost is always 0.
	/// </summary>
	public float GetValue()
	{
		return 0f;
	}

	/// <summary>
	/// Returns the city's growth stock minus the growth limit for the population left after paying.
	/// With Population 5 and PopulationValue 2, the limit is computed for 3. If PopulationValue
	/// were 5 or more, the result would be float.MaxValue.
	/// </summary>
	public float GetValue(SimulationObject simulationObject)
	{
		float population = simulationObject.GetPropertyValue(SimulationProperties.Population);
		float growthStock = simulationObject.GetPropertyValue(SimulationProperties.CityGrowthStock);
		float remainingPopulation = population - PopulationValue;
		if (remainingPopulation <= 0f)
		{
			return float.MaxValue;
		}
		float growthLimit = DepartmentOfTheInterior.ComputeGrowthLimit(remainingPopulation);
		return growthStock - growthLimit;
	}

	public void Deserialize(BinaryReader reader)
	{
		PopulationValue = reader.ReadSingle();
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(PopulationValue);
	}
}
