using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The city layer that builds what the other city layers ask for: on its ExecuteNeeds pass it queues, for every
/// pending EvaluableMessage_BuildingProduction of the city (posted by AILayer_Expansion), the construction of the
/// element at the message's position, and marks the request Producing; a request naming no known element is
/// cancelled. Unit requests (EvaluableMessage_UnitRequest, posted by AILayer_ArmyRecruitment) are evaluated for the city
/// on its EvaluateNeeds pass (the cost and the turns its production needs; a settler is available once the city's
/// population reaches its AI state's NetPopulationForSettlerPreRequisit), the economy layer validates the best city,
/// and the validated city queues the unit; the request keeps the construction's GUID, which the unit takes.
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
		this.AIEntity.RegisterPass(AIEntity.Passes.EvaluateNeeds.ToString(), "AILayer_Production_EvaluateNeedsPass", this.EvaluateNeeds);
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
		foreach (EvaluableMessage_UnitRequest request in this.aiEntityCity.Blackboard.GetMessages<EvaluableMessage_UnitRequest>(BlackboardLayerID.City, (EvaluableMessage_UnitRequest match) => match.EvaluationState == EvaluableMessage.EvaluableMessageState.Validate && match.ProductionEvaluations[match.ChosenEvaluation].CityGuid == city.GUID).ToList())
		{
			UnitDesign unitDesign;
			if (this.AIEntity.Empire.GetAgency<DepartmentOfDefense>().UnitDesignDatabase.TryGetValue(request.UnitModel, out unitDesign, false))
			{
				Ticket ticket;
				this.AIEntity.Empire.PlayerControllers.AI.PostOrder(new OrderQueueConstruction(this.AIEntity.Empire.Index, city.GUID, unitDesign, string.Empty), out ticket, (object sender, TicketRaisedEventArgs e) => request.ElementGuid = ((OrderQueueConstruction)e.Order).ConstructionGameEntityGUID);
				request.EvaluationState = EvaluableMessage.EvaluableMessageState.Producing;
			}
		}
	}

	protected override void EvaluateNeeds(StaticString context, StaticString pass)
	{
		base.EvaluateNeeds(context, pass);
		City city = this.aiEntityCity.City;
		float production = city.GetPropertyValue(SimulationProperties.NetCityProduction);
		foreach (EvaluableMessage_UnitRequest request in this.aiEntityCity.Blackboard.GetMessages<EvaluableMessage_UnitRequest>(BlackboardLayerID.City, (EvaluableMessage_UnitRequest match) => match.EvaluationState == EvaluableMessage.EvaluableMessageState.Pending && !match.ProductionEvaluations.Any((ProductionEvaluation evaluation) => evaluation.CityGuid == city.GUID)))
		{
			UnitDesign unitDesign;
			if (!this.AIEntity.Empire.GetAgency<DepartmentOfDefense>().UnitDesignDatabase.TryGetValue(request.UnitModel, out unitDesign, false) || !DepartmentOfTheTreasury.CheckConstructiblePrerequisites(city, unitDesign, ConstructionFlags.Prerequisite))
			{
				continue;
			}
			float cost = (unitDesign.Costs == null) ? 0f : unitDesign.Costs.Where((IConstructionCost match) => !match.Instant).Sum((IConstructionCost match) => DepartmentOfTheTreasury.GetProductionCostWithBonus(city.SimulationObject, unitDesign, match));
			bool settler = unitDesign.CheckUnitAbility(UnitAbility.ReadonlyColonize, -1);
			request.ProductionEvaluations.Add(new ProductionEvaluation_Unit
			{
				CityGuid = city.GUID,
				LayerTag = "Production",
				LayerScore = 1f,
				ProductionCost = cost,
				ProductionDurationInTurn = (int)Math.Ceiling(cost / Math.Max(1f, production)),
				Availability = (!settler || city.GetPropertyValue(SimulationProperties.Population) >= this.aiEntityCity.AICityState.NetPopulationForSettlerPreRequisit) ? 1f : 0f,
				State = ProductionEvaluation.EvaluationState.Evaluate
			});
		}
	}
}
