/*
 * Reads a WorldPath from the variable named by PathVarName and treats it as reachable this turn
 * when it has no control points. With PositiveCheckOn set to "YES", success means the path is
 * reachable, and any other value inverts that. A missing variable logs its name and fails.
 * Otherwise the error codes are 3 for no path, 20 for unreachable in positive mode and 21 for
 * reachable in negative mode.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using UnityEngine;
using Cyrotor.Unity.AI.BehaviourTree;

public class AIBehaviorTreeNode_Decorator_CanReachPositionInTurn : AIBehaviorTreeNode_Decorator
{
	public AIBehaviorTreeNode_Decorator_CanReachPositionInTurn()
	{
		this.PositiveCheckOn = "YES";
	}
	[XmlAttribute]
	public string PositiveCheckOn { get; set; }
	[XmlAttribute]
	public string PathVarName { get; set; }

    protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
        if (!aiBehaviorTree.Variables.ContainsKey(this.PathVarName))
		{
            aiBehaviorTree.LogError("{0} not set", new object[] { this.PathVarName });
            return State.Failure;
		}
        // The "as" cast turns a value of another type into null, so both a stored null and a wrong
        // type end at error code 3.
        WorldPath path = aiBehaviorTree.Variables[this.PathVarName] as WorldPath;
        if (path == null)
        {
            aiBehaviorTree.ErrorCode = 3;
            return State.Failure;
        }
        else
        {
            // As in the other decorators, the flag is only ever set to true, so it stays set on
            // later runs of this node.
            if (this.PositiveCheckOn.Equals("YES"))
            {
                this.positiveCheck = true;
            }
            if (this.positiveCheck)
            {
                if (this.CanReachPositionInTurn(path))
                {
                    return State.Success;
                }
                else
                {
                    aiBehaviorTree.ErrorCode = 20;
                    return State.Failure;
                }
            }
            else if (!this.CanReachPositionInTurn(path))
            {
                return State.Success;
            }
            else
            {
                aiBehaviorTree.ErrorCode = 21;
                return State.Failure;
            }
        }
	}
    // Utility methods -------------------------------------------------------------------------------------
    private bool CanReachPositionInTurn(WorldPath path)
    {
        // A path with 2 control points returns false and an empty array returns true, and
        // ControlPoints must not be null.
        if (path.ControlPoints.Length > 0)
        {
            return false;
        }
        return true;
    }
    // Private members -------------------------------------------------------------------------------------
    private bool positiveCheck;
}
