using System.Collections;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// The city layer that applies the AMAS population split: on its ExecuteNeeds pass it reads the city's
/// AmasCityDataMessage (posted by AILayer_AmasCity) and, when the split differs from the city's, posts an
/// OrderAssignPopulation with it.
/// </summary>
public class AILayer_Population : AILayer
{
	private AIEntity_City aiEntityCity;

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.aiEntityCity = aiEntity as AIEntity_City;
		this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Population_ExecuteNeedsPass", this.ExecuteNeeds);
	}

	public override void Release()
	{
		base.Release();
		this.aiEntityCity = null;
	}

	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		City city = this.aiEntityCity.City;
		AmasCityDataMessage message = null;
		foreach (AmasCityDataMessage candidate in this.aiEntityCity.Blackboard.GetMessages<AmasCityDataMessage>(BlackboardLayerID.City, (AmasCityDataMessage match) => match.CityGuid == city.GUID))
		{
			message = candidate;
			break;
		}
		if (message == null || message.PopulationRepartitions == null)
		{
			return;
		}
		StaticString[] populationNames = AILayer_AmasCity.PopulationAgentNames;
		float[] repartition = message.PopulationRepartitions;
		bool changed = false;
		for (int index = 0; index < populationNames.Length && index < repartition.Length; index++)
		{
			if (city.GetPropertyValue(populationNames[index]) != repartition[index])
			{
				changed = true;
				break;
			}
		}
		if (changed)
		{
			OrderAssignPopulation order = new OrderAssignPopulation(this.AIEntity.Empire.Index, city.GUID, populationNames, (float[])repartition.Clone());
			this.AIEntity.Empire.PlayerControllers.AI.PostOrder(order);
		}
	}
}
