/*
 * Base class for AI decorator nodes that sends the generic tree calls to typed overloads. When the
 * tree is an AIBehaviorTree, Execute and Initialize call the protected virtual versions that
 * subclasses override. By default those return Success and true.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;
using Cyrotor.Unity.AI.BehaviourTree;

public class AIBehaviorTreeNode_Decorator : BehaviourTreeNode
{
	public AIBehaviorTreeNode_Decorator()
	{
	}

	public override Cyrotor.Unity.AI.BehaviourTree.State Execute(BehaviourTree behaviourTree, params object[] parameters)
	{
        if (behaviourTree is AIBehaviorTree)
		{
            return this.Execute(behaviourTree as AIBehaviorTree, parameters);
		}
		// Any other kind of tree falls back to the base node behaviour.
		return base.Execute(behaviourTree, parameters);
	}
    protected virtual State Execute(AIBehaviorTree behaviorTree, params object[] parameters)
	{
        return State.Success;
	}
	public override bool Initialize(BehaviourTree behaviourTree)
	{
		if (behaviourTree is AIBehaviorTree)
		{
			return this.Initialize(behaviourTree as AIBehaviorTree);
		}
		// Initialization fails outright for any tree that is not an AIBehaviorTree.
		return false;
	}
    protected virtual bool Initialize(AIBehaviorTree questBehaviour)
	{
		return true;
	}
}
