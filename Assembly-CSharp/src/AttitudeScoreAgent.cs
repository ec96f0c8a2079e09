/*
 * Scores how this AI empire regards one other empire by adding up attitude scores. Initialize
 * caches the definition and both empires from the group contexts. Reset looks up the AI entity's
 * attitude layer and its attitude toward the receiving empire, and disables the agent if any link
 * is missing. ComputeInitValue sums the scores for the names and categories the definition lists,
 * and that sum becomes the starting value. ComputeInitValue relies on Reset having stored an
 * attitude first.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Simulation;


public class AttitudeScoreAgent : Agent
{
    private Empire empire;
    private Empire empireWhichReceives;
    private AILayer_Attitude.Attitude attitude;
    private AttitudeScoreAgentDefinition attitudeAgentDefinition;

    public AttitudeScoreAgent()
    {
    }

    public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
    {
        base.Initialize(agentDefinition, parentGroup);

        // Vérifications.
        this.attitudeAgentDefinition = agentDefinition as AttitudeScoreAgentDefinition;
        AIPlayer_MajorEmpire aiPlayerMajorEmpire = this.ParentGroup.Parent.ContextObject as AIPlayer_MajorEmpire;
        if (aiPlayerMajorEmpire == null)
            return;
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
        AIPlayer_MajorEmpire aiPlayerMajorEmpire = this.ParentGroup.Parent.ContextObject as AIPlayer_MajorEmpire;
        // The AI player comes from the grandparent group, the same context Initialize reads.
        var aiEntity = aiPlayerMajorEmpire.GetEntity<AIEntity_Empire>();
        if (aiEntity == null)
        {
            // Every early return skips base.Reset entirely and leaves the agent disabled.
            this.Enable = false;
            return;
        }

        var aiLayerAttitude = aiEntity.GetLayer<AILayer_Attitude>();
        if (aiLayerAttitude == null)
        {
            this.Enable = false;
            return;
        }

        // The attitude is fetched again on each Reset, so it reflects the current diplomatic
        // state. It depends on Initialize having set empireWhichReceives.
        this.attitude = aiLayerAttitude.GetAttitude(this.empireWhichReceives);
        if (this.attitude == null)
        {
            this.Enable = false;
            return;
        }

        base.Reset();

        // Activation.
        if (this.Enable == false) { return; }
    }

    public override void Release()
    {
        this.empire = null;
        this.empireWhichReceives = null;
        this.attitude = null;
        this.attitudeAgentDefinition = null;
        base.Release();
    }

    protected override void ComputeInitValue()
    {
        base.ComputeInitValue();

        // Example: names A and B score 2 and -1, and one listed category scores 3, so ValueInit is
        // 2 - 1 + 3 = 4. A null or empty list adds nothing.
        float value = 0f;

        // Evaluation pour chacun des types d'attitudes.
        if (this.attitudeAgentDefinition.AttitudeModifierNames != null)
        {
            for (int index = 0; index < this.attitudeAgentDefinition.AttitudeModifierNames.Length; index++)
            {
                value += this.attitude.Score.GetScoreByName(this.attitudeAgentDefinition.AttitudeModifierNames[index]);
            }
        }

        // Evaluation pour chacune des catégories d'attitudes.
        if (this.attitudeAgentDefinition.AttitudeModifierCategories != null)
        {
            for (int index = 0; index < this.attitudeAgentDefinition.AttitudeModifierCategories.Length; index++)
            {
                value += this.attitude.Score.GetScoreByCategory(this.attitudeAgentDefinition.AttitudeModifierCategories[index]);
            }
        }

        // Calcul final.
        this.ValueInit = value;
    }

    protected override void ComputeValue()
    {
        // Calcul.
        base.ComputeValue();
    }
}
