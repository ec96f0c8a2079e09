/*
 * Seeds an agent's initial value with the current score of the deciding empire's diplomatic
 * relation toward the receiving empire. Both empires are resolved in Initialize from the
 * grandparent and parent group contexts.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;

public class DiplomaticRelationScoreAgent : Agent
{
	private Empire empire;
	private Empire empireWhichReceives;

	public DiplomaticRelationScoreAgent()
	{
	}

	public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
	{
		base.Initialize(agentDefinition, parentGroup);
		AIPlayer_MajorEmpire aIPlayerMajorEmpire = base.ParentGroup.Parent.ContextObject as AIPlayer_MajorEmpire;
		this.empire = aIPlayerMajorEmpire.MajorEmpire;
		if (this.empire == null)
		{
			return;
		}
		this.empireWhichReceives = base.ParentGroup.ContextObject as Empire;
		if (this.empireWhichReceives == null)
		{
			return;
		}
	}

	public override void Release()
	{
		this.empire = null;
		base.Release();
	}

	public override void Reset()
	{
		base.Reset();
		if (!base.Enable)
		{
			return;
		}
	}

	protected override void ComputeInitValue()
	{
		base.ComputeInitValue();
		// Both empires must have been found by Initialize. Only the initial value comes from the
		// relation; later values are left to the base Agent.
		DepartmentOfForeignAffairs agency = this.empire.GetAgency<DepartmentOfForeignAffairs>();
		DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(this.empireWhichReceives);
		base.ValueInit = diplomaticRelation.Score;
	}
}
