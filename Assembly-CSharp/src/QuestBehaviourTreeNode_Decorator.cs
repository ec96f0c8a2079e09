using Cyrotor.Unity.AI.BehaviourTree;
using Event = Cyrotor.Unity.Event.Event;

/// <summary>
/// Base of the quest tree nodes that wait for an event of type T: the quest manager executes a quest's tree with
/// the event it heard; the node runs until an execution brings a T event that the subclass accepts (a rejected
/// event leaves it waiting), and fails in a tree that is not a QuestBehaviour.
/// </summary>
public abstract class QuestBehaviourTreeNode_Decorator<T> : BehaviourTreeNode where T : Event
{
	public override State Execute(BehaviourTree behaviourTree, params object[] parameters)
	{
		QuestBehaviour questBehaviour = behaviourTree as QuestBehaviour;
		if (questBehaviour == null)
		{
			return State.Failure;
		}

		if (parameters != null)
		{
			foreach (object parameter in parameters)
			{
				T e = parameter as T;
				if (e != null && this.Execute(questBehaviour, e, parameters) == State.Success)
				{
					return State.Success;
				}
			}
		}

		return State.Running;
	}

	public override bool Initialize(BehaviourTree behaviourTree)
	{
		QuestBehaviour questBehaviour = behaviourTree as QuestBehaviour;
		return questBehaviour != null && this.Initialize(questBehaviour);
	}

	protected abstract State Execute(QuestBehaviour questBehaviour, T e, params object[] parameters);

	protected virtual bool Initialize(QuestBehaviour questBehaviour)
	{
		return true;
	}
}
