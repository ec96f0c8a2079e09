/*
 * Compares the military power of the tree's "$Army" with that of the army stored under
 * TargetVarName. When PositiveCheckOn is "YES" it succeeds if the army can win, and otherwise it
 * succeeds if the army cannot. Each failure sets its own error code: 10 for no target, 13 for a
 * lost positive check and 14 for a won negative check. The single target is wrapped in a list so
 * that CanDefeatTargetList can add up the enemy power.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;
using Cyrotor.Unity.AI.BehaviourTree;

public class AIBehaviorTreeNode_Decorator_CanDefeatTarget : AIBehaviorTreeNode_Decorator
{
	public AIBehaviorTreeNode_Decorator_CanDefeatTarget()
	{
		// TargetVarName has no usable default and has to come from the tree's XML attribute.
		this.TargetVarName = null;
		this.PositiveCheckOn = "YES";
	}
	[XmlAttribute]
	public string TargetVarName { get; set; }
	[XmlAttribute]
	public string PositiveCheckOn { get; set; }

    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
        if (!aiBehaviorTree.Variables.ContainsKey("$Army"))
		{
            aiBehaviorTree.LogError("$Army not set", new object[] { });
            return State.Failure;
		}
        Army myArmy = aiBehaviorTree.Variables["$Army"] as Army;
        // This is a direct cast, so a stored value of another type throws instead of reaching the
        // null check, and a missing key or stored null gives error 10.
        Army target = null;
        if (aiBehaviorTree.Variables.ContainsKey(TargetVarName))
        {
            target = (Army)aiBehaviorTree.Variables[TargetVarName];
        }
        if (target == null)
        {
            aiBehaviorTree.ErrorCode = 10;
            return State.Failure;
        }
        else
        {
            // positiveCheck starts false and is only ever set to true, so once a run sees "YES"
            // this node instance keeps taking the positive branch.
            if (this.PositiveCheckOn.Equals("YES"))
            {
                this.positiveCheck = true;
            }
            List<Army> targetList = new List<Army>();
            targetList.Add(target);
            if (this.positiveCheck)
            {
                if (this.CanDefeatTargetList(myArmy, targetList))
                {
                    return State.Success;
                }
                else
                {
                    aiBehaviorTree.ErrorCode = 13;
                    return State.Failure;
                }
            }
            else if (!this.CanDefeatTargetList(myArmy, targetList))
            {
                return State.Success;
            }
            else
            {
                aiBehaviorTree.ErrorCode = 14;
                return State.Failure;
            }
        }
	}
    // Utility methods -------------------------------------------------------------------------------------
    private bool CanDefeatTargetList(Army army, List<Army> targetList)
    {
        float armyPower = army.GetPropertyValue(SimulationProperties.MilitaryPower);
        float enemyPower = 0f;
        for (int i = 0; i < targetList.Count; i++)
        {
            enemyPower += targetList[i].GetPropertyValue(SimulationProperties.MilitaryPower);
        }
        // The army wins when its power is at least 80% of the combined enemy power. For example,
        // with an army of 100, an enemy of 120 gives 96, which is a win, and an enemy of 130 gives
        // 104, which is a loss. Equal values count as a win.
        if (enemyPower * 0.8f > armyPower)
        {
            return false;
        }
        return true;
    }
    // Private members -------------------------------------------------------------------------------------
    private bool positiveCheck;
}
