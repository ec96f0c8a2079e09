#region Header
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
#endregion

/// <summary>
/// Moves the empire's armies: a go-to order gets its path from the pathfinding service; the army walks it tile by tile
/// while its movement points last, and goes on at each turn's end once its points are refilled.
/// </summary>
[OrderProcessor(typeof(OrderGoTo), "GoTo")]
public class DepartmentOfTransportation : Agency
{
	public DepartmentOfTransportation(global::Empire empire) : base(empire)
	{
		this.ArmiesWithPendingGoToInstructions = new List<ArmyGoToInstruction>();
	}

	/// <summary>
	/// The move-then-act instructions of armies still on their way.
	/// </summary>
	public List<ArmyGoToInstruction> ArmiesWithPendingGoToInstructions { get; private set; }

	/// <summary>
	/// Walks the army along its path from its present tile while it has movement points left (as the path's turns are
	/// computed, the last step of a turn may cost more than the points left). Returns true at the end of the path.
	/// </summary>
	public bool MoveAlongPath(Army army)
	{
		WorldPath worldPath = army.WorldPath;
		if (worldPath == null || worldPath.WorldPositions == null || worldPath.Length == 0)
		{
			return true;
		}
		int index = System.Array.IndexOf(worldPath.WorldPositions, army.WorldPosition);
		if (index < 0)
		{
			return true;
		}
		IPathfindingService pathfindingService = this.PathfindingService;
		float movement = army.GetPropertyValue(SimulationProperties.Movement);
		while (index + 1 < worldPath.Length && !army.IsLocked)
		{
			WorldPosition next = worldPath.WorldPositions[index + 1];
			float cost = pathfindingService.GetTransitionCost(army.WorldPosition, next, army, PathfindingFlags.IgnoreArmies, null);
			if (movement <= 0f || float.IsPositiveInfinity(cost))
			{
				break;
			}
			movement = System.Math.Max(0f, movement - cost);
			army.SetPropertyBaseValue(SimulationProperties.Movement, movement);
			army.WorldOrientation = this.WorldPositionningService.GetOrientation(army.WorldPosition, next);
			army.SetWorldPositionWithEstimatedTimeOfArrival(next, global::Game.Time);
			index++;
		}
		army.Refresh(false);
		return index + 1 >= worldPath.Length;
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		global::Game game = Services.GetService<IGameService>().Game as global::Game;
		this.PathfindingService = game.Services.GetService<IPathfindingService>();
		this.WorldPositionningService = game.Services.GetService<IWorldPositionningService>();
		base.Empire.RegisterPass("GameClientState_Turn_End", "ArmyMovementPerTurn", new Agency.Action(this.GameClientState_Turn_End_ArmyMovementPerTurn), new string[0]);
	}

	private IPathfindingService PathfindingService { get; set; }

	private IWorldPositionningService WorldPositionningService { get; set; }

	/// <summary>
	/// Refills every army's movement points, then moves on the armies that have a path left.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ArmyMovementPerTurn(string context, string name)
	{
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		foreach (Army army in departmentOfDefense.Armies.ToList())
		{
			army.SetPropertyBaseValue(SimulationProperties.Movement, army.GetPropertyValue(SimulationProperties.MaximumMovement));
			army.Refresh(false);
			if (this.armiesOnTheirWay.Contains(army) && this.MoveAlongPath(army))
			{
				this.armiesOnTheirWay.Remove(army);
			}
		}
		this.armiesOnTheirWay.RemoveAll(army => !departmentOfDefense.Armies.Contains(army));
		yield break;
	}

	private bool GoToPreprocessor(OrderGoTo order)
	{
		Army army = base.Empire.GetAgency<DepartmentOfDefense>().GetArmy(order.GameEntityGUID);
		if (army == null || !army.IsAbleToMove || !order.Destination.IsValid || order.Destination == army.WorldPosition)
		{
			return false;
		}
		PathfindingResult pathfindingResult = this.PathfindingService.FindPath(army, army.WorldPosition, order.Destination, PathfindingManager.RequestMode.Default, null, PathfindingFlags.IgnoreArmies, null);
		if (pathfindingResult == null)
		{
			return false;
		}
		order.WorldPath.Build(army, pathfindingResult, pathfindingResult.CompletPathLength + 1, false);
		order.EstimatedTimeOfArrival = global::Game.Time;
		return order.WorldPath.IsValid;
	}

	private IEnumerator GoToProcessor(OrderGoTo order)
	{
		Army army = base.Empire.GetAgency<DepartmentOfDefense>().GetArmy(order.GameEntityGUID);
		if (army == null)
		{
			yield break;
		}
		army.SetWorldPathWithEstimatedTimeOfArrival(order.WorldPath, order.EstimatedTimeOfArrival);
		if (this.MoveAlongPath(army))
		{
			this.armiesOnTheirWay.Remove(army);
		}
		else if (!this.armiesOnTheirWay.Contains(army))
		{
			this.armiesOnTheirWay.Add(army);
		}
	}

	private readonly List<Army> armiesOnTheirWay = new List<Army>();
}
