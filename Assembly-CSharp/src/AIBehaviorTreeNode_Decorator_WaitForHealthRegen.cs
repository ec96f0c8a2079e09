/*
 * Behavior-tree decorator that reads the army from the $Army variable and succeeds only when its
 * Health divided by MaximumHealth is strictly above HealthRatioMinimum. Otherwise it fails and
 * records the reason in the tree's ErrorCode.
 */
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Xml.Serialization;
using System.Xml.Serialization;

/// <summary>
/// Invokes the node wrapped only if the army has reached the maximum health points. 
/// </summary>
public class AIBehaviorTreeNode_Decorator_WaitForHealthRegen : AIBehaviorTreeNode_Decorator
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AIBehaviorTreeNode_Decorator_WaitForHealthRegen"/> class.
    /// </summary>
    public AIBehaviorTreeNode_Decorator_WaitForHealthRegen()
    {
        // Default threshold, replaced by the XML attribute of the same name when one is given.
        this.HealthRatioMinimum = 0.9f;
    }

    /// <summary>
    /// Gets or sets the HealthRatioMinimum.
    /// </summary>
    [XmlAttribute]
    public float HealthRatioMinimum { get; set; }

    /// <summary>
    /// Executes the specified behavior tree.
    /// </summary>
    /// <param name="aiBehaviorTree">The behavior tree.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns>
    /// The <see cref="State" /> of the behavior tree.
    /// </returns>
    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
    {
        // Without the variable the node logs and fails before any army is read.
        if (!aiBehaviorTree.Variables.ContainsKey("$Army"))
        {
            aiBehaviorTree.LogError("$Army not set");
            return State.Failure;
        }

        Army army = aiBehaviorTree.Variables["$Army"] as Army;
        float minHealth = army.GetPropertyValue(SimulationProperties.Health);
        float maxHealth = army.GetPropertyValue(SimulationProperties.MaximumHealth);
        // With Health 45 and MaximumHealth 50 the ratio is 0.9, which does not pass the default
        // threshold because the comparison is strict.
        float healthRatio = minHealth / maxHealth;

        if (healthRatio > this.HealthRatioMinimum)
        {
            return State.Success;
        }
        DepartmentOfDefense agency = army.Empire.GetAgency<DepartmentOfDefense>();
        // Both branches fail; the error code tells whether the army cannot be healed at its
        // current position or can be healed there but is not yet above the threshold.
        if (!agency.CanBeHealedAtWorldPosition(army.WorldPosition))
        {
            aiBehaviorTree.ErrorCode = AIDebugErrorCode.NoPositionForHealing;
            return State.Failure;
        }
        aiBehaviorTree.ErrorCode = AIDebugErrorCode.InvalidState;
        return State.Failure;
    }


}
