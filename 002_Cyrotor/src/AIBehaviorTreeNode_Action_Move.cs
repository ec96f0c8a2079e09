/*
 * A behaviour-tree action that moves the tree's army to the position held by a variable (or, when the variable holds
 * a target such as an army, to the stoppable tile beside it nearest to the army). The first
 * run finds a path and posts a go-to order through the empire's AI player controller; the node then
 * runs until the army stands on the position (its path goes on from turn to turn). It fails with
 * error code 2 for an invalid position, 3 when no path leads there, 1 when the order is refused and
 * 12 when the army stopped elsewhere.
 */
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class AIBehaviorTreeNode_Action_Move : AIBehaviorTreeNode_Action
{
	private Ticket ticket;

	[XmlAttribute]
	public string DestinationVarName { get; set; }

	public override void Release()
	{
		base.Release();
		this.ticket = null;
	}

	protected override State Execute(AIBehaviorTree aiBehaviorTree, params object[] parameters)
	{
		object value;
		Army army = aiBehaviorTree.Variables.TryGetValue("$Army", out value) ? value as Army : null;
		if (army == null)
		{
			aiBehaviorTree.LogError("$Army not set");
			return State.Failure;
		}
		IPathfindingService pathfindingService = Services.GetService<IGameService>().Game.Services.GetService<IPathfindingService>();
		IWorldPositionable target = aiBehaviorTree.Variables.TryGetValue(this.DestinationVarName, out value) ? value as IWorldPositionable : null;
		if (target != null)
		{
			IWorldPositionningService worldPositionningService = Services.GetService<IGameService>().Game.Services.GetService<IWorldPositionningService>();
			value = Enumerable.Range(0, 6).Select(direction => worldPositionningService.GetNeighbourTile(target.WorldPosition, (WorldOrientation)direction)).Where(tile => tile.IsValid && (tile == army.WorldPosition || pathfindingService.IsTileStopable(tile, army, PathfindingFlags.None))).OrderBy(tile => worldPositionningService.GetDistance(army.WorldPosition, tile)).DefaultIfEmpty(WorldPosition.Invalid).First();
		}
		if (!(value is WorldPosition) || !((WorldPosition)value).IsValid)
		{
			aiBehaviorTree.ErrorCode = 2;
			return State.Failure;
		}
		WorldPosition destination = (WorldPosition)value;
		if (army.WorldPosition == destination)
		{
			this.ticket = null;
			return State.Success;
		}
		if (this.ticket == null)
		{
			if (pathfindingService.FindPath(army, army.WorldPosition, destination, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies, null) == null)
			{
				aiBehaviorTree.ErrorCode = 3;
				return State.Failure;
			}
			aiBehaviorTree.AICommander.Empire.PlayerControllers.AI.PostOrder(new OrderGoTo(army.Empire.Index, army.GUID, destination), out this.ticket, null);
			return State.Running;
		}
		if (!this.ticket.Raised)
		{
			return State.Running;
		}
		if (this.ticket.PostOrderResponse != PostOrderResponse.Processed)
		{
			this.ticket = null;
			aiBehaviorTree.ErrorCode = 1;
			return State.Failure;
		}
		if (army.WorldPath == null || army.WorldPath.Destination != destination)
		{
			this.ticket = null;
			aiBehaviorTree.ErrorCode = 12;
			return State.Failure;
		}
		return State.Running;
	}
}
