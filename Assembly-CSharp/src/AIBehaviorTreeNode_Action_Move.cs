/*
 * A behaviour-tree action that moves the tree's army to the position held by a variable, or beside the
 * entity (a city, a village, an army) it holds: the stoppable neighbour tile of the entity nearest the
 * army that a path reaches, and it succeeds at once when the army stands beside the entity. The first
 * run finds a path and posts a go-to order through the empire's AI player controller; the node then
 * runs until the army stands on the position (its path goes on from turn to turn). It fails with
 * error code 2 for an invalid position, 3 when no path leads there, 1 when the order is refused and
 * 12 when the army stopped elsewhere.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.AI.BehaviourTree;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class AIBehaviorTreeNode_Action_Move : AIBehaviorTreeNode_Action
{
	private Ticket ticket;

	private WorldPosition destination;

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
		IWorldPositionable target = aiBehaviorTree.Variables.TryGetValue(this.DestinationVarName, out value) ? value as IWorldPositionable : null;
		if (target != null && Services.GetService<IGameService>().Game.Services.GetService<IWorldPositionningService>().GetDistance(army.WorldPosition, target.WorldPosition) <= 1)
		{
			this.ticket = null;
			return State.Success;
		}
		if (this.ticket == null && target != null)
		{
			value = this.GetTileBeside(army, target.WorldPosition);
		}
		else if (target != null)
		{
			value = this.destination;
		}
		if (!(value is WorldPosition) || !((WorldPosition)value).IsValid)
		{
			aiBehaviorTree.ErrorCode = (target == null) ? 2 : 3;
			return State.Failure;
		}
		WorldPosition destination = (WorldPosition)value;
		this.destination = destination;
		if (army.WorldPosition == destination)
		{
			this.ticket = null;
			return State.Success;
		}
		if (this.ticket == null)
		{
			IPathfindingService pathfindingService = Services.GetService<IGameService>().Game.Services.GetService<IPathfindingService>();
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

	/// <summary>
	/// The tile beside the target, where the army may stop, that the army reaches by the shortest path; Invalid when
	/// none is reached.
	/// </summary>
	private WorldPosition GetTileBeside(Army army, WorldPosition targetPosition)
	{
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		IPathfindingService pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		WorldPosition best = WorldPosition.Invalid;
		int bestLength = int.MaxValue;
		for (int orientation = 0; orientation < 6; orientation++)
		{
			WorldPosition tile = worldPositionningService.GetNeighbourTile(targetPosition, (WorldOrientation)orientation, 1);
			PathfindingResult path = (tile.IsValid && pathfindingService.IsTileStopable(tile, army, PathfindingFlags.IgnoreArmies, null)) ? pathfindingService.FindPath(army, army.WorldPosition, tile, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies, null) : null;
			if (path != null && worldPositionningService.GetDistance(army.WorldPosition, tile) < bestLength)
			{
				best = tile;
				bestLength = worldPositionningService.GetDistance(army.WorldPosition, tile);
			}
		}
		return best;
	}
}
