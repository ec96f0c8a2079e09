/*
 * This agent sits in a rival empire's group and is scored at zero throughout. Initialize takes the
 * evaluating empire from the grandparent group's AI player context and the receiving empire from
 * its own group's context. Both value computations run the base step and then overwrite its result
 * with zero.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.AI.Amas;

using Cyrotor.Unity.AI.Amas.Simulation;

public class AllianceTermAgent : SimulationAgent
{
    private Empire empire;
    private Empire empireWhichReceives;

    public AllianceTermAgent()
    {
    }

    public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
    {
        // The base initialization has to run first, because ParentGroup is read right after it.
        base.Initialize(agentDefinition, parentGroup);

        // Vérifications.
        AIPlayer_MajorEmpire aiPlayerMajorEmpire = this.ParentGroup.Parent.ContextObject as AIPlayer_MajorEmpire;
        this.empire = aiPlayerMajorEmpire.MajorEmpire;
        if (this.empire == null)
        {
            return;
        }

        this.empireWhichReceives = this.ParentGroup.ContextObject as Empire;
        if (this.empireWhichReceives == null)
        {
            return;
        }
    }

    public override void Reset()
    {
        base.Reset();

        // Activation.
        if (this.Enable == false) { return; }
    }

    public override void Release()
    {
        this.empire = null;
        this.contextSimulationObject = null;
        base.Release();
    }

    protected override void ComputeInitValue()
    {
        base.ComputeInitValue();

        // Assigning after the base call overrides anything the base computed, so the initial value
        // is always 0.
        this.ValueInit = 0f;
    }

    protected override void ComputeValue()
    {
        base.ComputeValue();

        // The same applies here: the current value is forced to 0 on every computation.
        this.Value = 0f;
    }
}
