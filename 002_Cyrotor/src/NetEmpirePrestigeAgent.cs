using UnityEngine;
using System;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// Rates the empire's net empire point income on a 0..1 scale between the worst and best case its
/// cities' population choices allow.
/// </summary>
public class NetEmpirePrestigeAgent : SimulationNormalizedAgent
{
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

	/// <summary>
	/// Builds the range from every city's population split, then places the current empire income
	/// inside it.
	/// </summary>
	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		float propertyValue = this.empire.GetPropertyValue(SimulationProperties.NetEmpirePoint);
		float num = 0f;
		float num2 = 0f;
		float num3 = 0f;
		for (int i = 0; i < this.netEmpirePointAgents.Length; i++)
		{
			SimulationNormalizedAgent simulationNormalizedAgent = this.netEmpirePointAgents[i];
			City city = simulationNormalizedAgent.ContextObject as City;
			float propertyValue2 = city.GetPropertyValue(SimulationProperties.NetCityEmpirePoint);
			float propertyValue3 = city.GetPropertyValue(SimulationProperties.CityPointPopulation);
			float propertyValue4 = city.GetPropertyValue(SimulationProperties.BaseCityPointPerPopulation);
			float propertyValue5 = city.GetPropertyValue(SimulationProperties.Population);
			// Minimum assumes no population works on empire points. Example: net 10, 2 workers at
			// 3 each gives 4.
			num += propertyValue2 - propertyValue3 * propertyValue4;
			num2 += propertyValue2;
			// Maximum assumes all population works on empire points. Example: net 10, 2 of 5
			// workers at 3 each gives 19.
			num3 += propertyValue2 + (propertyValue5 - propertyValue3) * propertyValue4;
		}
		// Income that does not come from cities, such as empire-wide bonuses, is added to both
		// ends of the range.
		float num4 = propertyValue - num2;
		base.MinimumValue = num + num4;
		base.MaximumValue = num3 + num4;
		float num5 = base.MaximumValue - base.MinimumValue;
		// A range of zero or near zero (no cities, or no population to move) would divide by zero,
		// so the initial value is left as the base set it.
		if (Math.Abs(num5) <= 1.401298E-45f)
		{
			return;
		}
		// Example: a range of 4..19 and a current income of 10 give 0.4.
		float num6 = (propertyValue - base.MinimumValue) / num5;
		base.ValueInit = Mathf.Clamp(num6, base.ValueMin, base.ValueMax);
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		float num = 0f;
		// Each city agent's unnormalized value is its proposed income, so the difference from its
		// current income shifts the empire total.
		for (int i = 0; i < this.netEmpirePointAgents.Length; i++)
		{
			SimulationNormalizedAgent simulationNormalizedAgent = this.netEmpirePointAgents[i];
			City city = simulationNormalizedAgent.ContextObject as City;
			float propertyValue = city.GetPropertyValue(SimulationProperties.NetCityEmpirePoint);
			num += simulationNormalizedAgent.UnnormalizedValue - propertyValue;
		}
		float propertyValue2 = this.empire.GetPropertyValue(SimulationProperties.NetEmpirePoint);
		float num2 = propertyValue2 + num;
		// A zero or near-zero range from ComputeInitValue leaves the value as the base set it.
		float num3 = base.MaximumValue - base.MinimumValue;
		if (Math.Abs(num3) <= 1.401298E-45f)
		{
			return;
		}
		base.Value = Mathf.Clamp((num2 - base.MinimumValue) / num3, base.ValueMin, base.ValueMax);
	}
}

/// <summary>
/// Rates net city money against a third of the cost of buying one population, so 1 means income
/// covers that share.
/// </summary>
public class PopulationBuyoutReferenceRatioAgent : SimulationAgent
{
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
		// Cities that cannot buy population skip this agent completely.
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
		float propertyValue = this.city.GetPropertyValue(SimulationProperties.NetCityMoney);
		float populationBuyOutCost = DepartmentOfTheTreasury.GetPopulationBuyOutCost(this.city);
		float num = PopulationBuyoutReferenceRatioAgent.MoneyIncomeBuyoutPercent * populationBuyOutCost;
		// Zero or negative income rates as 0 instead of a negative ratio. Example: income 20
		// against a cost of 120 gives 20 / 39.6, about 0.5.
		float num2 = (propertyValue > 0f) ? (propertyValue / num) : 0f;
		base.ValueInit = Math.Max(base.ValueMin, Math.Min(num2, base.ValueMax));
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		float num = this.netCityMoneyAgent.UnnormalizedValue;
		float populationBuyOutCost = DepartmentOfTheTreasury.GetPopulationBuyOutCost(this.city);
		float num2 = PopulationBuyoutReferenceRatioAgent.MoneyIncomeBuyoutPercent * populationBuyOutCost;
		float num3 = (num > 0f) ? (num / num2) : 0f;
		base.Value = Math.Max(base.ValueMin, Math.Min(num3, base.ValueMax));
	}
}

/// <summary>
/// Estimates how many turns the city needs to grow: the food gap between growth limits divided by
/// net growth, clamped.
/// </summary>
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
		// While a colonizing unit is first in the queue the agent turns off, because that unit
		// takes population away.
		ConstructionQueue constructionQueue = this.departmentOfIndustry.GetConstructionQueue(this.city);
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
		float num = this.ComputeSimulationValue(this.interpreterContext, base.AgentDefinition as PopulationReferenceTurnCountAgentDefinition);
		float propertyValue = this.contextSimulationObject.GetPropertyValue(SimulationProperties.NetCityGrowth);
        float max, min;
		this.departmentOfTheInterior.GetGrowthLimits(num, out min, out max);
		float num2 = max - min;
		// The division runs before the sign check, so a zero growth gives infinity but is replaced
		// on the next line.
		float num3 = Math.Max(base.ValueMin, Math.Min(num2 / propertyValue, base.ValueMax));
        // Zero or negative growth means the city never grows, so it rates as the maximum turn
        // count.
        base.ValueInit = (propertyValue > 0f) ? num3 : base.ValueMax;
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		float num = this.ComputeSimulationValue(this.interpreterContext, base.AgentDefinition as PopulationReferenceTurnCountAgentDefinition);
		float num2 = this.foodPopulationAgent.UnnormalizedValue * num;
		float propertyValue = this.contextSimulationObject.GetPropertyValue(SimulationProperties.FoodPopulation);
		// Population the proposed food share would add or remove compared with the current split.
		float num3 = num2 - propertyValue;
		float propertyValue2 = this.contextSimulationObject.GetPropertyValue(SimulationProperties.BaseFoodPerPopulation);
		float propertyValue3 = this.contextSimulationObject.GetPropertyValue(SimulationProperties.NetCityGrowth);
		// Each moved worker changes growth by the base food per population.
		float num4 = propertyValue3 + num3 * propertyValue2;
        float max, min;
		this.departmentOfTheInterior.GetGrowthLimits(num, out min, out max);
		float num5 = max - min;
		float num6 = Math.Max(base.ValueMin, Math.Min(num5 / num4, base.ValueMax));
		base.Value = (num4 > 0f) ? num6 : base.ValueMax;
	}

	/// <summary>
	/// Runs the definition's population formula. Returns 0 when there is no formula or it does not
	/// give a float.
	/// </summary>
	private float ComputeSimulationValue(InterpreterContext context, PopulationReferenceTurnCountAgentDefinition simulationInterpreterValueDefinition)
	{
        if (simulationInterpreterValueDefinition.InterpreterTokensValue == null)
        {
			return 0f;
        }
		object obj = Interpreter.Execute(simulationInterpreterValueDefinition.InterpreterTokensValue, context);
		if (obj == null || !(obj is float))
		{
			return 0f;
		}
		return (float)obj;
	}
}
