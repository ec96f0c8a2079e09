/// <summary>
/// Ends its branch with Failure every time it runs, with no side effects and no state.
/// </summary>
public class QuestBehaviourTreeNode_Action_Fail : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_Fail()
	{
	}

	protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		return Cyrotor.Unity.AI.BehaviourTree.State.Failure;
	}
}
