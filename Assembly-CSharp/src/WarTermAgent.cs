/*
 * Carries the war term of a diplomatic evaluation as a plain agent. It resolves the deciding and
 * receiving empires like the other term agents but sets no value itself, so ValueInit and Value
 * are whatever the base Agent computes.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;

public class WarTermAgent : Agent
{
	private Empire empire;
	private Empire empireWhichReceives;

	public WarTermAgent()
	{
	}

	public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
	{
		base.Initialize(agentDefinition, parentGroup);
		// The grandparent group's context must be an AIPlayer_MajorEmpire, since its MajorEmpire
		// is read without a check.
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
		this.empireWhichReceives = null;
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
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
	}
}
