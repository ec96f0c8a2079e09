/*
 * Behaviour tree decorator that succeeds only for a game event named Debug_PressKey and fails for
 * any other event, letting a quest branch wait on that event.
 */
using Cyrotor;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Event;

public class QuestBehaviourTreeNode_Decorator_Debug_PressKey : QuestBehaviourTreeNode_Decorator<GameEvent>
{
	public static StaticString Name;

	static QuestBehaviourTreeNode_Decorator_Debug_PressKey()
	{
		QuestBehaviourTreeNode_Decorator_Debug_PressKey.Name = "Debug_PressKey";
	}

	public QuestBehaviourTreeNode_Decorator_Debug_PressKey()
	{
	}

	protected override State Execute(QuestBehaviour questBehaviour, GameEvent e, params object[] parameters)
	{
		// The static Name doubles as the event name to match.
		if (e.EventName == QuestBehaviourTreeNode_Decorator_Debug_PressKey.Name)
		{
			return State.Success;
		}
		return State.Failure;
	}
}
