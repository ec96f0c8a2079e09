/*
 * Rates how urgently the empire needs prestige for its next empire plan, as a ratio clamped to the
 * agent's value range. Initialize caches the AI empire entity, the planning department, the plan
 * period and the NetEmpirePrestige agent from the ResourceEvaluationAmas group. Reset reads the
 * plan account's EmpirePoint credit and the target cost. The compute methods turn the shortfall
 * and the turns already spent into the ratio.
 */
using System;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EmpirePlanNeedPrestigeRatioAgent : SimulationAgent
{
	private AIEntity aiEntityEmpire;

	private DepartmentOfPlanificationAndDevelopment departmentOfPlanification;

	private Empire empire;

	private float empirePlanAccountCredit;

	private float empirePlanPeriod;

	private Agent netEmpirePrestigeAgent;

	private float wantedPrestige;

	public EmpirePlanNeedPrestigeRatioAgent()
	{
	}

	public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
	{
		base.Initialize(agentDefinition, parentGroup);
		AIPlayer_MajorEmpire contextObject = base.ContextObject as AIPlayer_MajorEmpire;
		if (contextObject == null)
		{
			return;
		}
		this.empire = contextObject.MajorEmpire;
		if (this.empire == null)
		{
			return;
		}
		this.aiEntityEmpire = contextObject.GetEntity<AIEntity_Empire>();
		this.departmentOfPlanification = this.empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
		this.empirePlanPeriod = (float)this.departmentOfPlanification.EmpirePlanPeriod;
		this.netEmpirePrestigeAgent = null;
		AgentGroupPath agentGroupPath = new AgentGroupPath("ResourceEvaluationAmas");
		Agent[] validatedAgent = agentGroupPath.GetValidatedAgent(base.ParentGroup, (StaticString)"NetEmpirePrestige");
		// Takes the first validated agent; the lookup must return at least one, or indexing
		// throws.
		this.netEmpirePrestigeAgent = validatedAgent[0];
	}

	public override void Release()
	{
		this.empire = null;
		this.aiEntityEmpire = null;
		this.netEmpirePrestigeAgent = null;
		this.departmentOfPlanification = null;
		base.Release();
	}

	public override void Reset()
	{
		base.Reset();
		if (!base.Enable)
		{
			return;
		}
		AILayer_AccountManager layer = this.aiEntityEmpire.GetLayer<AILayer_AccountManager>();
		if (layer == null)
		{
			// Without an account manager the agent disables itself and keeps its earlier credit
			// and target.
			base.Enable = false;
			return;
		}
		layer.TryGetAccountCredit(AILayer_AccountManager.EmpirePlanAccountName, DepartmentOfTheTreasury.Resources.EmpirePoint, out this.empirePlanAccountCredit);
		float totalCost = 0f;
		// The target is the summed EmpirePoint cost, bonuses included, of the unlocked plans of
		// the first plan class only.
		StaticString[] empirePlanClasses = this.departmentOfPlanification.GetEmpirePlanClasses();
		EmpirePlanDefinition[] unlockedEmpirePlanForEra = this.departmentOfPlanification.GetUnlockedEmpirePlanForEra(empirePlanClasses[0]);
		for (int i = 0; i < (int)unlockedEmpirePlanForEra.Length; i++)
		{
			totalCost = totalCost + (float)DepartmentOfTheTreasury.GetProductionCostWithBonus(this.empire.SimulationObject, unlockedEmpirePlanForEra[i], DepartmentOfTheTreasury.Resources.EmpirePoint);
		}
		this.wantedPrestige = totalCost;
	}

	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		// The initial value uses only the banked credit. Example: target 100, credit 40, period 10
		// and 3 turns remaining give missing 60, elapsed 10 - (3 - 1) = 8 and ratio (60 + 8) /
		// (100 + 10) ≈ 0.62.
		float missingPrestige = Math.Max(this.wantedPrestige - this.empirePlanAccountCredit, 0f);
		if (missingPrestige <= 0f)
		{
			base.ValueInit = 0f;
			return;
		}
		// Remaining turns are clamped into 0..period, so elapsed runs from 1 up to period + 1.
		float remainingTurns = Mathf.Clamp((float)this.departmentOfPlanification.EmpirePlanChoiceRemainingTurn, 0f, this.empirePlanPeriod);
		float elapsedTurns = this.empirePlanPeriod - (remainingTurns - 1f);
		float ratio = (missingPrestige + elapsedTurns) / (this.wantedPrestige + this.empirePlanPeriod);
		base.ValueInit = Mathf.Clamp(ratio, base.ValueMin, base.ValueMax);
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		// The net prestige agent's value is added to the credit. With net 20, the example above
		// needs 40 and rates (40 + 8) / 110 ≈ 0.44; a covered target gives 0.
		float availablePrestige = this.empirePlanAccountCredit + this.netEmpirePrestigeAgent.Value;
		float prestigeDifference = this.wantedPrestige - availablePrestige;
		float missingPrestige = ((prestigeDifference > 0f ? prestigeDifference : 0f));
		if (missingPrestige <= 0f)
		{
			base.Value = 0f;
			return;
		}
		float remainingTurns = Mathf.Clamp((float)this.departmentOfPlanification.EmpirePlanChoiceRemainingTurn, 0f, this.empirePlanPeriod);
		float elapsedTurns = this.empirePlanPeriod - (remainingTurns - 1f);
		float ratio = (missingPrestige + elapsedTurns) / (this.wantedPrestige + this.empirePlanPeriod);
		base.Value = Mathf.Clamp(ratio, base.ValueMin, base.ValueMax);
	}
}
