/*
 * Succeeds only when the army held in the tree's "$Army" variable can be healed at its current
 * world position, which it asks of that army's empire's DepartmentOfDefense agency. If the
 * variable is missing, it logs an error and fails.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;
using Cyrotor.Unity.AI.BehaviourTree;

public class AIBehaviorTreeNode_Decorator_CanBeHealedAtPosition : AIBehaviorTreeNode_Decorator
{
	public AIBehaviorTreeNode_Decorator_CanBeHealedAtPosition()
	{
	}

    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
        if (!aiBehaviorTree.Variables.ContainsKey("$Army"))
		{
            aiBehaviorTree.LogError("$Army not set", new object[] { });
            return State.Failure;
		}
        // The variable must hold an Army, because the result is dereferenced on the next line
        // without a null check.
        Army myArmy = aiBehaviorTree.Variables["$Army"] as Army;
        DepartmentOfDefense agency = myArmy.Empire.GetAgency<DepartmentOfDefense>();
        if (!agency.CanBeHealedAtWorldPosition(myArmy.WorldPosition))
        {
            return State.Failure;
        }
        return State.Success;
	}
}
