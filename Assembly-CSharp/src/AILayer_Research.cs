using System.Collections;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;

/// <summary>
/// The empire layer that reads the research weights of the AMAS (AmasEmpireDataMessage, posted by AILayer_AmasEmpire):
/// on its ExecuteNeeds pass, while the empire's research queue is empty, it ranks the technologies the empire may
/// research (not researched, prerequisites and instant costs met) by their AI parameters named after
/// AILayer_AmasEmpire.ResearchAgentNames, each weighed by its research weight, and queues the best one through the
/// AI player controller.
/// </summary>
public class AILayer_Research : AILayer
{
	private DecisionMaker<ConstructibleElement> decisionMaker;

	private float[] researchWeights;

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		this.decisionMaker = new DecisionMaker<ConstructibleElement>(AIScheduler.Services.GetService<IConstructibleElementEvaluationAIHelper>(), aiEntity.Empire.SimulationObject, this.DecisionParameterContextModifier, null);
		for (int index = 0; index < AILayer_AmasEmpire.ResearchAgentNames.Length; index++)
		{
			this.decisionMaker.RegisterOutput(AILayer_AmasEmpire.ResearchAgentNames[index]);
		}
		this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Research_ExecuteNeedsPass", this.ExecuteNeeds);
	}

	public override void Release()
	{
		base.Release();
		this.decisionMaker = null;
	}

	protected override void ExecuteNeeds(StaticString context, StaticString pass)
	{
		base.ExecuteNeeds(context, pass);
		Empire empire = this.AIEntity.Empire;
		DepartmentOfScience departmentOfScience = empire.GetAgency<DepartmentOfScience>();
		if (departmentOfScience.ResearchQueue.Length > 0)
		{
			return;
		}
		AmasEmpireDataMessage message = this.AIEntity.AIPlayer.Blackboard.GetMessages<AmasEmpireDataMessage>(BlackboardLayerID.Empire).FirstOrDefault();
		this.researchWeights = (message == null) ? null : message.ResearchWeights;
		ConstructibleElement[] technologies = Databases.GetDatabase<ConstructibleElement>(false).GetValues().Where((ConstructibleElement element) => element is TechnologyDefinition && departmentOfScience.GetTechnologyState(element) == DepartmentOfScience.ConstructibleElement.State.NotResearched && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, element, new string[] { ConstructionFlags.Prerequisite }) && empire.GetAgency<DepartmentOfTheTreasury>().CheckConstructibleInstantCosts(empire, element)).ToArray();
		Decision[] decisions = this.decisionMaker.EvaluateDecisions(technologies);
		if (decisions.Length > 0)
		{
			empire.PlayerControllers.AI.PostOrder(new OrderQueueResearch(empire.Index, (DepartmentOfScience.ConstructibleElement)decisions[0].Element));
		}
	}

	private float DecisionParameterContextModifier(ConstructibleElement element, StaticString aiParameterName)
	{
		int index = System.Array.IndexOf(AILayer_AmasEmpire.ResearchAgentNames, aiParameterName);
		return (this.researchWeights == null || index < 0 || index >= this.researchWeights.Length) ? 0f : this.researchWeights[index];
	}
}
