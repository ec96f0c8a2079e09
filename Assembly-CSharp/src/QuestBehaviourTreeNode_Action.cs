/*
 * Base class for quest behaviour-tree action nodes. The tree-level Execute and Initialize accept
 * any BehaviourTree but pass it on only when it is a QuestBehaviour, calling protected overloads
 * that subclasses override. With any other tree type, Execute returns Failure and Initialize
 * returns false. The default overloads succeed without doing anything.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

public class QuestBehaviourTreeNode_Action : BehaviourTreeNode
{
	public QuestBehaviourTreeNode_Action()
	{
	}

	public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
	{
		QuestBehaviour questBehaviour = behaviourTree as QuestBehaviour;
		if (questBehaviour != null)
		{
			return Execute(questBehaviour, parameters);
		}
		return State.Failure;
	}

	public override bool Initialize(BehaviourTree behaviourTree)
	{
		QuestBehaviour questBehaviour = behaviourTree as QuestBehaviour;
		if (questBehaviour != null)
		{
			return Initialize(questBehaviour);
		}
		return false;
	}

	protected virtual State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		return State.Success;
	}

	protected virtual bool Initialize(QuestBehaviour questBehaviour)
	{
		return true;
	}
}
