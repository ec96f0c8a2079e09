using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The city layer that builds what the other city layers ask for: on its ExecuteNeeds pass it queues, for every
/// pending EvaluableMessage_BuildingProduction of the city (posted by AILayer_Expansion), the construction of the
/// element at the message's position, and marks the request Producing; a request naming no known element is
/// cancelled.
/// </summary>
public class AILayer_Production : AILayer
{
	private AIEntity_City aiEntityCity;

	private IDatabase<DepartmentOfIndustry.ConstructibleElement> constructibleElementDatabase;

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.aiEntityCity = aiEntity as AIEntity_City;
		this.constructibleElementDatabase = Databases.GetDatabase<DepartmentOfIndustry.ConstructibleElement>(false);
		this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Production_ExecuteNeedsPass", this.ExecuteNeeds);
	}

	public override void Release()
	{
		base.Release();
		this.aiEntityCity = null;
		this.constructibleElementDatabase = null;
	}

	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		City city = this.aiEntityCity.City;
		List<EvaluableMessage_BuildingProduction> requests = new List<EvaluableMessage_BuildingProduction>(this.aiEntityCity.Blackboard.GetMessages<EvaluableMessage_BuildingProduction>(BlackboardLayerID.City, (EvaluableMessage_BuildingProduction match) => match.CityGuid == city.GUID && match.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending));
		for (int index = 0; index < requests.Count; index++)
		{
			EvaluableMessage_BuildingProduction request = requests[index];
			DepartmentOfIndustry.ConstructibleElement constructibleElement;
			if (this.constructibleElementDatabase == null || !this.constructibleElementDatabase.TryGetValue(request.ConstructibleElementName, out constructibleElement))
			{
				request.EvaluationState = EvaluableMessage.EvaluableMessageState.Cancel;
				continue;
			}
			OrderQueueConstruction order = new OrderQueueConstruction(this.AIEntity.Empire.Index, city.GUID, constructibleElement, request.BuildingPosition, string.Empty);
			this.AIEntity.Empire.PlayerControllers.AI.PostOrder(order);
			request.EvaluationState = EvaluableMessage.EvaluableMessageState.Producing;
		}
	}
}
