/*
 * Chooses an economic policy from the strategy layer's scores and sets the administration
 * speciality of mature cities to match it. It also manages city-layer evaluable messages on the AI
 * blackboard. In the local-needs pass, messages still producing are closed as successes unless
 * their element is a Construction, and all other messages are reset or, if already reset,
 * cancelled. In the execute-needs pass, unit requests are served from highest score down. Each
 * request takes the fastest available option in a city whose remaining production, tracked in
 * usedCities across requests, is positive. Only BeginTurn is saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

public class AILayer_Economy : AILayer, IXmlSerializable
{
	public enum EconomicPolicy
	{
		Undefined = -1,
		Growth,
		UnitProduction,
		MaximumNumber
	}
	
	private IGameEntityRepositoryService gameEntityRepositoryService;
	private DepartmentOfTheInterior departmentOfTheInterior;
	private IEntityInfoAIHelper entityInfoAIHelper;
	private AILayer_Economy.EconomicPolicy currentEconomicPolicy;
	/// <summary>
	/// Set only by ReadXml. While it is false, every local-needs pass overwrites BeginTurn with the
	/// current turn.
	/// </summary>
	private bool loadedFromSerialization;
	/// <summary>
	/// Rebuilt on each execute pass: maps a city GUID to production not yet assigned, that is stock
	/// plus net production minus the cost of requests already validated there.
	/// </summary>
	private Dictionary<GameEntityGUID, float> usedCities = new Dictionary<GameEntityGUID, float>();
	private DepartmentOfTheTreasury departmentOfTheTreasury;

    // Constructors
    public AILayer_Economy ()
    {
    }

	// Methods
    public override void ReadXml(XmlReader reader)
    {
        this.loadedFromSerialization = true;
        BeginTurn = reader.GetAttribute<int>("BeginTurn");
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString<int>("BeginTurn", BeginTurn);
        base.WriteXml(writer);
    }

    public int BeginTurn
    {
        get;
        set;
    }

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
        this.currentEconomicPolicy = AILayer_Economy.EconomicPolicy.Undefined;
        this.BeginTurn = -1;
		this.departmentOfTheInterior = base.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>();
		this.departmentOfTheTreasury = base.AIEntity.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.entityInfoAIHelper = AIScheduler.Services.GetService<IEntityInfoAIHelper>();
		IGameService gameService = Services.GetService<IGameService>();
		this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		base.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Economy_CreateLocalNeeds_ParseEvaluableMessage", new AIEntity.AIAction(this.CreateLocalNeeds_ParseEvaluableMessage), new StaticString[0]);
		base.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Economy_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds), new StaticString[0]);
		base.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Economy_ExecuteNeeds_ParseEvaluableMessages", new AIEntity.AIAction(this.ExecuteNeeds_ParseEvaluableMessage), new StaticString[0]);
		yield break;
	}
	
	public override IEnumerator Load()
	{
		yield return base.Load();
		yield break;
	}
	
	public override void Release()
	{
		base.Release();
        this.departmentOfTheInterior = null;
        this.departmentOfTheTreasury = null;
		this.entityInfoAIHelper = null;
		this.gameEntityRepositoryService = null;
	}
	
	/// <summary>
	/// The loop covers only Growth (0) and UnitProduction (1), looking each up by its enum name.
	/// Ties keep the lower value because the comparison is strict: scores 0.4 and 0.4 pick Growth,
	/// and 0.3 and 0.6 pick UnitProduction. If no score exceeds float.MinValue, bestPolicy stays -1, which
	/// is Undefined.
	/// </summary>
	public AILayer_Economy.EconomicPolicy GetBestEconomyPolicy()
	{
		AILayer_Strategy layer = base.AIEntity.GetLayer<AILayer_Strategy>();
		int bestPolicy = -1;
		float bestScore = float.MinValue;
		for(int i = 0; i < 2; i++)
		{
			float score = layer.GetScore(AILayer_Strategy.EconomyScoring, ((AILayer_Economy.EconomicPolicy)i).ToString());
			if(score > bestScore)
			{
				bestScore = score;
				bestPolicy = i;
			}
		}
		return (AILayer_Economy.EconomicPolicy)bestPolicy;
	}
	
	protected override void CreateLocalNeeds(StaticString context, StaticString pass)
	{
		base.CreateLocalNeeds(context, pass);
		AILayer_Economy.EconomicPolicy bestEconomyPolicy = this.GetBestEconomyPolicy();
		this.currentEconomicPolicy = bestEconomyPolicy;
		// After a load the saved BeginTurn is kept; otherwise it follows the current turn.
		if(!this.loadedFromSerialization)
		{
            IGameService gameService = Services.GetService<IGameService>();
            Game game = gameService.Game as Game;
			this.BeginTurn = game.Turn;
		}
		// Only cities the helper reports as mature are changed; other cities keep their
		// speciality.
		List<City> matureCities = new List<City>();
		for(int i = 0; i < this.departmentOfTheInterior.Cities.Count; i++)
		{
			City city = this.departmentOfTheInterior.Cities[i];
			if(this.entityInfoAIHelper.IsCityMature(city))
			{
				matureCities.Add(city);
			}
		}
		// Undefined changes nothing. A speciality is only changed when it differs from the target,
		// so settled cities get no repeated change calls.
		switch(this.currentEconomicPolicy)
		{
		case AILayer_Economy.EconomicPolicy.Growth:
			for(int j = 0; j < matureCities.Count; j++)
			{
				if(matureCities[j].AdministrationSpeciality != "Enhance")
				{
					matureCities[j].ChangeAdministrationSpeciality("Enhance");
				}
			}
			break;
		case AILayer_Economy.EconomicPolicy.UnitProduction:
			for(int k = 0; k < matureCities.Count; k++)
			{
				if(matureCities[k].AdministrationSpeciality != "Increase_UnitProduction")
				{
					matureCities[k].ChangeAdministrationSpeciality("Increase_UnitProduction");
				}
			}
			break;
		}
	}
	
	private void CreateLocalNeeds_ParseEvaluableMessage(StaticString context, StaticString pass)
	{
		List<EvaluableMessage> messages = new List<EvaluableMessage>();
		messages.AddRange(base.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage>(BlackboardLayerID.City));
		for(int i = 0; i < messages.Count; i++)
		{
			// A Producing message whose element is found and is not a Construction is closed as
			// produced and successful with zero time-out. If the element is missing or is a
			// Construction, the message stays Producing.
			if(messages[i].EvaluationState == EvaluableMessage.EvaluableMessageState.Producing)
			{
                IGameEntity gameEntity;
                if(!this.gameEntityRepositoryService.TryGetValue(messages[i].ElementGuid, out gameEntity))
                {
                    continue;
                }
				if(gameEntity is Construction)
				{
					continue;
				}
                messages[i].EvaluationState = EvaluableMessage.EvaluableMessageState.Produced;
                messages[i].State = BlackboardMessage.StateValue.Message_Success;
				messages[i].TimeOut = 0;
			}
			else
			{
				// A message that was already Reset when this pass began is cancelled with zero
				// time-out. Every other non-producing message loses its evaluations, so
				// evaluation starts afresh.
				if(messages[i].EvaluationState == EvaluableMessage.EvaluableMessageState.Reset)
				{
					messages[i].EvaluationState = EvaluableMessage.EvaluableMessageState.Cancel;
					messages[i].State = BlackboardMessage.StateValue.Message_Canceled;
					messages[i].TimeOut = 0;
					continue;
				}
				messages[i].EvaluationState = EvaluableMessage.EvaluableMessageState.Reset;
				messages[i].ProductionEvaluations.Clear();
			}
		}
	}
	
	private void ExecuteNeeds_ParseEvaluableMessage(StaticString context, StaticString pass)
	{
		List<EvaluableMessage_UnitRequest> unitRequests = new List<EvaluableMessage_UnitRequest>();
		unitRequests.AddRange(base.AIEntity.AIPlayer.Blackboard.GetMessages<EvaluableMessage_UnitRequest>(BlackboardLayerID.City));
		// Descending MessageScore, so higher-scoring requests claim city production first.
		unitRequests.Sort((EvaluableMessage_UnitRequest left, EvaluableMessage_UnitRequest right) => -1*left.MessageScore.CompareTo(right.MessageScore));
		this.usedCities.Clear();
        for(int i = 0; i < unitRequests.Count; i++)
		{
			if(unitRequests[i].EvaluationState == EvaluableMessage.EvaluableMessageState.Pending)
			{
				// Shortest ProductionDurationInTurn first, ties broken by higher Availability. The
				// cast treats every evaluation in a unit request as a ProductionEvaluation_Unit.
				unitRequests[i].ProductionEvaluations.Sort(delegate(ProductionEvaluation left, ProductionEvaluation right)
				{
					int comparison = left.ProductionDurationInTurn.CompareTo(right.ProductionDurationInTurn);
					if(comparison == 0)
					{
                        comparison = -1 * ((ProductionEvaluation_Unit)left).Availability.CompareTo(((ProductionEvaluation_Unit)right).Availability);
					}
					return comparison;
				});
                for(int j = 0; j < unitRequests[i].ProductionEvaluations.Count; j++)
                {
                    ProductionEvaluation_Unit productionEvaluationAssignArmy = unitRequests[i].ProductionEvaluations[j] as ProductionEvaluation_Unit;
                    // Only unit evaluations tagged Production with a non-negative layer score are
                    // considered.
                    if(productionEvaluationAssignArmy != null && productionEvaluationAssignArmy.LayerTag == "Production")
                    {
                        if(productionEvaluationAssignArmy.LayerScore >= 0f)
                        {
                            float availableProduction = 0f;
                            City city = this.gameEntityRepositoryService[unitRequests[i].ProductionEvaluations[j].CityGuid] as City;
                            if(city != null)
                            {
                                if(this.usedCities.ContainsKey(city.GUID))
                                {
                                    availableProduction = this.usedCities[city.GUID];
                                }
                                else
                                {
                                    // On a city's first use in this pass, its budget is its
                                    // Production stock (0 if it cannot be read) plus
                                    // NetCityProduction. For example, stock 20 and net 15 give 35.
                                    if(!this.departmentOfTheTreasury.TryGetResourceStockValue(city, DepartmentOfTheTreasury.Resources.Production, out availableProduction, false))
                                    {
                                        availableProduction = 0f;
                                    }
                                    availableProduction += city.GetPropertyValue(SimulationProperties.NetCityProduction);
                                    this.usedCities.Add(city.GUID, availableProduction);
                                }
                                // The first evaluation, in sorted order, whose city has a positive
                                // budget and whose Availability is at least 1 wins. The message is
                                // validated, its index recorded and the cost subtracted. A budget
                                // of 35 with cost 50 leaves -15, so later requests skip that city
                                // this pass.
                                if(availableProduction > 0f)
                                {
                                    if(productionEvaluationAssignArmy.Availability >= 1f)
                                    {
                                        unitRequests[i].ProductionEvaluations[j].State = ProductionEvaluation.EvaluationState.Validated;
                                        unitRequests[i].EvaluationState = EvaluableMessage.EvaluableMessageState.Validate;
                                        unitRequests[i].ChosenEvaluation = j;
                                        availableProduction -= unitRequests[i].ProductionEvaluations[j].ProductionCost;
                                        this.usedCities[city.GUID] = availableProduction;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
			}
		}
	}
}
