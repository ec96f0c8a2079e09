/*
 * Three AI agents that score a proposed economic change. NetEmpirePrestigeAgent places the
 * empire's net empire points between a minimum and a maximum built from each city's point
 * population. PopulationBuyoutReferenceRatioAgent compares a city's net money with a third of its
 * population buyout cost. PopulationReferenceTurnCountAgent estimates how many turns growth needs
 * to cover the gap between growth limits. Each agent caches its collaborators in Initialize and
 * Reset and drops them in Release. ComputeInitValue works from current property values, and
 * ComputeValue works from sibling agents' proposed unnormalized values.
 */
using UnityEngine;
using System;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class NetEmpirePrestigeAgent : SimulationNormalizedAgent
{
	/// <summary>
	/// Set only when the context object is an AIPlayer_MajorEmpire.
	/// </summary>
	private Empire empire;

	private SimulationNormalizedAgent[] netEmpirePointAgents;

	public NetEmpirePrestigeAgent()
		: base()
	{
	}

	public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
	{
		base.Initialize(agentDefinition, parentGroup);
		AIPlayer_MajorEmpire aIPlayer_MajorEmpire = base.ContextObject as AIPlayer_MajorEmpire;
		if (aIPlayer_MajorEmpire == null)
		{
			return;
		}
		this.empire = aIPlayer_MajorEmpire.MajorEmpire;
		if (this.empire == null)
		{
			return;
		}
	}

	public override void Reset()
	{
		AgentGroupPath agentGroupPath = new AgentGroupPath("ResourceEvaluationAmas/CityAgentGroup");
		// Collects the "NetCityEmpirePoint" agents of the city group before base.Reset runs. The
		// cast turns any agent that is not a SimulationNormalizedAgent into a null element.
		Agent[] validatedAgent = agentGroupPath.GetValidatedAgent(base.ParentGroup, "NetCityEmpirePoint");
		if (validatedAgent != null)
		{
            this.netEmpirePointAgents = Array.ConvertAll<Agent, SimulationNormalizedAgent>(validatedAgent, (Agent agent) => { return agent as SimulationNormalizedAgent; });
		}
		else
		{
			this.netEmpirePointAgents = new SimulationNormalizedAgent[0];
		}
		base.Reset();
		if (!base.Enable)
		{
			return;
		}
	}

	public override void Release()
	{
		this.empire = null;
		this.netEmpirePointAgents = null;
		base.Release();
	}

	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		float netEmpirePoint = this.empire.GetPropertyValue(SimulationProperties.NetEmpirePoint);
		float minimumNetEmpirePoint = 0f;
		float citiesNetEmpirePoint = 0f;
		float maximumNetEmpirePoint = 0f;
		// For each city, the minimum assumes all point population gives up its points and the
		// maximum assumes all remaining population is turned into points. Example: net 10, point
		// population 2, per-population 3, population 5 gives minimum 4 and maximum 19.
		for (int i = 0; i < this.netEmpirePointAgents.Length; i++)
		{
			SimulationNormalizedAgent simulationNormalizedAgent = this.netEmpirePointAgents[i];
			City city = simulationNormalizedAgent.ContextObject as City;
			float netCityEmpirePoint = city.GetPropertyValue(SimulationProperties.NetCityEmpirePoint);
			float cityPointPopulation = city.GetPropertyValue(SimulationProperties.CityPointPopulation);
			float baseCityPointPerPopulation = city.GetPropertyValue(SimulationProperties.BaseCityPointPerPopulation);
			float population = city.GetPropertyValue(SimulationProperties.Population);
			minimumNetEmpirePoint += netCityEmpirePoint - cityPointPopulation * baseCityPointPerPopulation;
			citiesNetEmpirePoint += netCityEmpirePoint;
			maximumNetEmpirePoint += netCityEmpirePoint + (population - cityPointPopulation) * baseCityPointPerPopulation;
		}
		// Points not coming from cities are added to both bounds. With empire net 25, other is 15,
		// so Min is 19, Max is 34, range is 15 and ValueInit is (25-19)/15 = 0.4.
		float otherNetEmpirePoint = netEmpirePoint - citiesNetEmpirePoint;
		base.MinimumValue = minimumNetEmpirePoint + otherNetEmpirePoint;
		base.MaximumValue = maximumNetEmpirePoint + otherNetEmpirePoint;
		float range = base.MaximumValue - base.MinimumValue;
		// A zero range returns before dividing, which leaves ValueInit as the base set it; the Min
		// and Max values are already stored.
		if (Math.Abs(range) <= float.Epsilon)
		{
			return;
		}
		float normalizedValue = (netEmpirePoint - base.MinimumValue) / range;
		base.ValueInit = Mathf.Clamp(normalizedValue, base.ValueMin, base.ValueMax);
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		float proposedIncomeChange = 0f;
		for (int i = 0; i < this.netEmpirePointAgents.Length; i++)
		{
			SimulationNormalizedAgent simulationNormalizedAgent = this.netEmpirePointAgents[i];
			City city = simulationNormalizedAgent.ContextObject as City;
			float netCityEmpirePoint = city.GetPropertyValue(SimulationProperties.NetCityEmpirePoint);
			// Sums how far each city agent's proposed value moves from the city's current points.
			// Continuing the example, a proposal of 13 against 10 adds 3, giving 28 and (28-19)/15
			// = 0.6.
			proposedIncomeChange += simulationNormalizedAgent.UnnormalizedValue - netCityEmpirePoint;
		}
		float netEmpirePoint = this.empire.GetPropertyValue(SimulationProperties.NetEmpirePoint);
		float proposedNetEmpirePoint = netEmpirePoint + proposedIncomeChange;
		// A zero or near-zero range from ComputeInitValue leaves the value as the base set it.
		float range = base.MaximumValue - base.MinimumValue;
		if (Math.Abs(range) <= float.Epsilon)
		{
			return;
		}
		// Uses the bounds stored by ComputeInitValue; they are not recomputed here.
		base.Value = Mathf.Clamp((proposedNetEmpirePoint - base.MinimumValue) / range, base.ValueMin, base.ValueMax);
	}
}

public class PopulationBuyoutReferenceRatioAgent : SimulationAgent
{
	/// <summary>
	/// Share of the buyout cost used as the reference income.
	/// </summary>
	private const float MoneyIncomeBuyoutPercent = 0.33f;

	private City city;

	private SimulationNormalizedAgent netCityMoneyAgent;

	public PopulationBuyoutReferenceRatioAgent() : base()
	{
	}

	public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
	{
		base.Initialize(agentDefinition, parentGroup);
		this.city = (base.ContextObject as City);
		if (this.city == null)
		{
			return;
		}
	}

	public override void Reset()
	{
		base.Reset();
		if (!base.Enable)
		{
			return;
		}
		// A city that cannot buy out population disables the agent, so netCityMoneyAgent is
		// fetched only for cities that can.
		if (!DepartmentOfTheInterior.CanBuyoutPopulation(this.city))
		{
			base.Enable = false;
			return;
		}
		this.netCityMoneyAgent = (this.ParentGroup.GetAgent("NetCityMoney") as SimulationNormalizedAgent);
	}

	public override void Release()
	{
		this.city = null;
		this.netCityMoneyAgent = null;
        base.Release();
	}

	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		float netCityMoney = this.city.GetPropertyValue(SimulationProperties.NetCityMoney);
		float populationBuyOutCost = DepartmentOfTheTreasury.GetPopulationBuyOutCost(this.city);
		float referenceIncome = PopulationBuyoutReferenceRatioAgent.MoneyIncomeBuyoutPercent * populationBuyOutCost;
		// Example: cost 300 gives reference 99, so net money 49.5 gives ratio 0.5. Non-positive
		// money gives 0 before clamping, and a zero cost with positive money divides to infinity,
		// which clamps to ValueMax.
		float ratio = (netCityMoney > 0f) ? (netCityMoney / referenceIncome) : 0f;
		base.ValueInit = Math.Max(base.ValueMin, Math.Min(ratio, base.ValueMax));
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		// Uses the sibling agent's proposed money instead of the city property used in
		// ComputeInitValue.
		float netCityMoney = this.netCityMoneyAgent.UnnormalizedValue;
		float populationBuyOutCost = DepartmentOfTheTreasury.GetPopulationBuyOutCost(this.city);
		float referenceIncome = PopulationBuyoutReferenceRatioAgent.MoneyIncomeBuyoutPercent * populationBuyOutCost;
		float ratio = (netCityMoney > 0f) ? (netCityMoney / referenceIncome) : 0f;
		base.Value = Math.Max(base.ValueMin, Math.Min(ratio, base.ValueMax));
	}
}

public class PopulationReferenceTurnCountAgent : SimulationAgent
{
	private DepartmentOfTheInterior departmentOfTheInterior;

	private DepartmentOfIndustry departmentOfIndustry;

	private City city;

	private SimulationNormalizedAgent foodPopulationAgent;

	private InterpreterContext interpreterContext;

	public PopulationReferenceTurnCountAgent() : base()
	{
	}

	public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
	{
		base.Initialize(agentDefinition, parentGroup);
		this.city = (base.ContextObject as City);
		if (this.city == null)
		{
			return;
		}
        // This context evaluates the definition's population reference tokens against the city's
        // simulation object.
        this.interpreterContext = new InterpreterContext(this.contextSimulationObject);
        this.departmentOfTheInterior = this.city.Empire.GetAgency<DepartmentOfTheInterior>();
        this.departmentOfIndustry = this.city.Empire.GetAgency<DepartmentOfIndustry>();
	}

	public override void Reset()
	{
		base.Reset();
		if (!base.Enable)
		{
			return;
		}
		if (this.departmentOfTheInterior == null)
		{
			base.Enable = false;
			return;
		}
		this.foodPopulationAgent = (this.ParentGroup.GetAgent("FoodPopulation") as SimulationNormalizedAgent);
		ConstructionQueue constructionQueue = this.departmentOfIndustry.GetConstructionQueue(this.city);
		// The agent is disabled when the first queued item is a unit design that has the
		// ReadonlyColonize ability.
		if (constructionQueue != null && constructionQueue.Length > 0)
		{
			UnitDesign unitDesign = constructionQueue.PeekAt(0).ConstructibleElement as UnitDesign;
			if (unitDesign != null && unitDesign.CheckUnitAbility(UnitAbility.ReadonlyColonize, -1))
			{
				base.Enable = false;
				return;
			}
		}
	}

	public override void Release()
	{
		this.city = null;
		this.departmentOfIndustry = null;
		this.departmentOfTheInterior = null;
		this.foodPopulationAgent = null;
		this.interpreterContext = null;
        base.Release();
	}

	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		float referencePopulation = this.ComputeSimulationValue(this.interpreterContext, base.AgentDefinition as PopulationReferenceTurnCountAgentDefinition);
		float netCityGrowth = this.contextSimulationObject.GetPropertyValue(SimulationProperties.NetCityGrowth);
        float max, min;
		this.departmentOfTheInterior.GetGrowthLimits(referencePopulation, out min, out max);
		float growthGap = max - min;
		// Example: limits 100 and 160 with growth 20 give 60/20 = 3 turns. When growth is zero or
		// negative, the quotient is discarded and ValueMax is used.
		float turnCount = Math.Max(base.ValueMin, Math.Min(growthGap / netCityGrowth, base.ValueMax));
        base.ValueInit = (netCityGrowth > 0f) ? turnCount : base.ValueMax;
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		float referencePopulation = this.ComputeSimulationValue(this.interpreterContext, base.AgentDefinition as PopulationReferenceTurnCountAgentDefinition);
		// The food agent's unnormalized value is scaled by the reference population to get a
		// proposed food population.
		float proposedFoodPopulation = this.foodPopulationAgent.UnnormalizedValue * referencePopulation;
		float foodPopulation = this.contextSimulationObject.GetPropertyValue(SimulationProperties.FoodPopulation);
		float foodPopulationChange = proposedFoodPopulation - foodPopulation;
		float baseFoodPerPopulation = this.contextSimulationObject.GetPropertyValue(SimulationProperties.BaseFoodPerPopulation);
		float netCityGrowth = this.contextSimulationObject.GetPropertyValue(SimulationProperties.NetCityGrowth);
		// Each extra unit of food population adds its base food to growth. Example: proposed 4
		// against current 3 with base food 2 raises growth by 2.
		float proposedNetCityGrowth = netCityGrowth + foodPopulationChange * baseFoodPerPopulation;
        float max, min;
		this.departmentOfTheInterior.GetGrowthLimits(referencePopulation, out min, out max);
		float growthGap = max - min;
		float turnCount = Math.Max(base.ValueMin, Math.Min(growthGap / proposedNetCityGrowth, base.ValueMax));
		base.Value = (proposedNetCityGrowth > 0f) ? turnCount : base.ValueMax;
	}

	/// <summary>
	/// Returns 0 when the definition has no tokens or the result is not a boxed float, so an
	/// integer result also gives 0.
	/// </summary>
	private float ComputeSimulationValue(InterpreterContext context, PopulationReferenceTurnCountAgentDefinition simulationInterpreterValueDefinition)
	{
        if (simulationInterpreterValueDefinition.InterpreterTokensValue == null)
        {
			return 0f;
        }
		object value = Interpreter.Execute(simulationInterpreterValueDefinition.InterpreterTokensValue, context);
		if (value == null || !(value is float))
		{
			return 0f;
		}
		return (float)value;
	}
}
