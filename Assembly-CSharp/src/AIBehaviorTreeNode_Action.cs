/*
 * Base for AI action nodes. The generic Execute and Initialize overrides downcast the tree to
 * AIBehaviorTree and dispatch to the protected overloads that subclasses override, which by
 * default return Success and true.
 */
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;


public class AIBehaviorTreeNode_Action : BehaviourTreeNode {
	public AIBehaviorTreeNode_Action() {
	}

	public override State Execute(BehaviourTree behaviourTree, params object[] parameters) {
		if (behaviourTree is AIBehaviorTree) {
			return this.Execute(behaviourTree as AIBehaviorTree, parameters);
		}
		return base.Execute(behaviourTree, parameters);
	}

	public override bool Initialize(BehaviourTree behaviourTree) {
		if (behaviourTree is AIBehaviorTree) {
			return this.Initialize(behaviourTree as AIBehaviorTree);
		}
		// Any other tree type fails initialization.
		return false;
	}

	protected virtual State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters) {
		return State.Success;
	}

	protected virtual bool Initialize(AIBehaviorTree aiBehaviorTree) {
		return true;
	}
}
