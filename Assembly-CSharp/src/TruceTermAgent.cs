/*
 * Carries the truce term of a diplomatic evaluation as a simulation agent whose value never leaves
 * zero. Initialize takes the deciding empire from the grandparent group's context, which must be
 * an AIPlayer_MajorEmpire, and the receiving empire from the parent group's context. Release
 * clears both before releasing the base.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Amas.Simulation;
using Cyrotor.Unity.Simulation;

public class TruceTermAgent : SimulationAgent
{
	private Empire empire;
	private Empire empireWhichReceives;

	public TruceTermAgent()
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
		// Overwrites whatever the base produced, and ComputeValue likewise forces Value to zero,
		// so this term always reads as zero.
		base.ValueInit = 0f;
	}

	protected override void ComputeValue()
	{
		base.ComputeValue();
		base.Value = 0f;
	}
}
