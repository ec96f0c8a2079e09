/// <summary>
/// Marks the quest initiator's empire as eliminated and asks the server to carry out the
/// elimination. If the empire lacks the eliminated tag, it applies the simulation descriptor stored
/// under "EmpireEliminated" and refreshes the empire. When the descriptor database or that entry is
/// missing, it adds the tag directly instead. The OrderEliminateEmpire is posted through the player
/// controller with id "server" even when the tag was already present. It is skipped only when that
/// controller or the repository control is unavailable, and the node always returns Success.
/// </summary>
public class QuestBehaviourTreeNode_Action_Elimination : QuestBehaviourTreeNode_Action
{
	public QuestBehaviourTreeNode_Action_Elimination()
	{
	}

	protected override Cyrotor.Unity.AI.BehaviourTree.State Execute(QuestBehaviour questBehaviour, params object[] parameters)
	{
		Cyrotor.Unity.Game.IGameService service = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		Empire empire = questBehaviour.Initiator;
		if (!empire.SimulationObject.Tags.Contains(Empire.TagEmpireEliminated))
		{
			Cyrotor.Unity.Simulation.SimulationDescriptor item = null;
			Cyrotor.Unity.Framework.IDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor> database = Cyrotor.Unity.Framework.Databases.GetDatabase<Cyrotor.Unity.Simulation.SimulationDescriptor>(false);
			if (database != null)
			{
				database.TryGetValue(new Cyrotor.StaticString("EmpireEliminated"), out item);
			}
			if (item != null)
			{
				empire.AddDescriptor(item, false);
				empire.Refresh(true);
			}
			else
			{
				empire.SimulationObject.Tags.AddTag(Empire.TagEmpireEliminated);
			}
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
		if (playerControllerRepositoryControl != null)
		{
			PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById(new Cyrotor.StaticString("server"));
			if (playerControllerById != null)
			{
				OrderEliminateEmpire order = new OrderEliminateEmpire(questBehaviour.Initiator.Index);
				playerControllerById.PostOrder(order);
			}
		}
		return Cyrotor.Unity.AI.BehaviourTree.State.Success;
	}
}
