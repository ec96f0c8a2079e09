#region Header
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
#endregion

/// <summary>
/// Moves the empire's armies: a go-to order gets its path from the pathfinding service; the army walks it tile by tile
/// while its movement points last, and goes on at each turn's end once its points are refilled. A go-to that colonizes,
/// executes an army action or attacks at its end hands that on to its instruction, which the server's host keeps until
/// the army stops at the end of its path. A lock order locks or unlocks a target on behalf of an army.
/// </summary>
[OrderProcessor(typeof(OrderGoTo), "GoTo")]
[OrderProcessor(typeof(OrderGoToAndColonize), "GoToAndColonize")]
[OrderProcessor(typeof(OrderGoToAndExecute), "GoToAndExecute")]
[OrderProcessor(typeof(OrderGoToAndAttack), "GoToAndAttack")]
[OrderProcessor(typeof(OrderLockTarget), "LockTarget")]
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

	/// <summary>
	/// Reads the armies on their way (by GUID: DepartmentOfDefense, read before this agency, has read them with their
	/// paths) and the pending instructions, each made again of the class it was written under.
	/// </summary>
	public override void ReadXml(XmlReader reader)
	{
		base.ReadXml(reader);
		int count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("ArmiesOnTheirWay");
		for (int index = 0; index < count; index++)
		{
			this.armiesOnTheirWay.Add(base.Empire.GetAgency<DepartmentOfDefense>().GetArmy(reader.ReadElementString<ulong>("ArmyGUID")));
		}

		reader.ReadEndElement("ArmiesOnTheirWay");
		count = reader.GetAttribute<int>("Count");
		reader.ReadStartElement("ArmiesWithPendingGoToInstructions");
		for (int index = 0; index < count; index++)
		{
			ArmyGoToInstruction armyGoToInstruction = (ArmyGoToInstruction)System.Activator.CreateInstance(System.Type.GetType(reader.Reader.Name), true);
			reader.ReadElementSerializable(ref armyGoToInstruction);
			this.ArmiesWithPendingGoToInstructions.Add(armyGoToInstruction);
		}

		reader.ReadEndElement("ArmiesWithPendingGoToInstructions");
	}

	/// <summary>
	/// Writes the armies on their way (their GUIDs; each army saves its path) and the pending instructions, each under
	/// its class name.
	/// </summary>
	public override void WriteXml(XmlWriter writer)
	{
		base.WriteXml(writer);
		writer.WriteStartElement("ArmiesOnTheirWay");
		writer.WriteAttributeString("Count", this.armiesOnTheirWay.Count);
		this.armiesOnTheirWay.ForEach(army => writer.WriteElementString<ulong>("ArmyGUID", army.GUID));
		writer.WriteEndElement();
		writer.WriteStartElement("ArmiesWithPendingGoToInstructions");
		writer.WriteAttributeString("Count", this.ArmiesWithPendingGoToInstructions.Count);
		for (int index = 0; index < this.ArmiesWithPendingGoToInstructions.Count; index++)
		{
			ArmyGoToInstruction armyGoToInstruction = this.ArmiesWithPendingGoToInstructions[index];
			writer.WriteElementSerializable(ref armyGoToInstruction);
		}

		writer.WriteEndElement();
	}

	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		global::Game game = Services.GetService<IGameService>().Game as global::Game;
		this.PathfindingService = game.Services.GetService<IPathfindingService>();
		this.WorldPositionningService = game.Services.GetService<IWorldPositionningService>();
		this.GameEntityRepositoryService = game.Services.GetService<IGameEntityRepositoryService>();
		base.Empire.RegisterPass("GameClientState_Turn_End", "ArmyMovementPerTurn", new Agency.Action(this.GameClientState_Turn_End_ArmyMovementPerTurn), new string[0]);
	}

	private IGameEntityRepositoryService GameEntityRepositoryService { get; set; }

	private IPathfindingService PathfindingService { get; set; }

	private IWorldPositionningService WorldPositionningService { get; set; }

	/// <summary>
	/// Refills every army's movement points, then moves on the armies that have a path left.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ArmyMovementPerTurn(string context, string name)
	{
		DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		if (((global::Empire)base.Empire).PlayerControllers.Server != null)
		{
			// The instructions read from a save start moving again, for the armies still there (one moving already goes on).
			this.ArmiesWithPendingGoToInstructions.FindAll(pending => pending.Army != null).ForEach(pending => pending.StartMoving());
		}

		foreach (Army army in departmentOfDefense.Armies.ToList())
		{
			army.SetPropertyBaseValue(SimulationProperties.Movement, army.GetPropertyValue(SimulationProperties.MaximumMovement));
			army.Refresh(false);
			if (this.armiesOnTheirWay.Contains(army) && this.MoveAlongPath(army))
			{
				this.armiesOnTheirWay.Remove(army);
				this.StopMoving(army);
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
		return this.GoToProcessor(order, army => null);
	}

	/// <summary>
	/// The go-to's own checks, for an army action of the database and a destination where the empire can found a city.
	/// </summary>
	private bool GoToAndColonizePreprocessor(OrderGoToAndColonize order)
	{
		ArmyAction armyAction = Databases.GetDatabase<ArmyAction>(false).GetValue(order.ArmyActionName);
		return armyAction != null && this.GoToPreprocessor(order) && base.Empire.GetAgency<DepartmentOfTheInterior>().CanColonizeRegion(order.Destination, armyAction, false);
	}

	private IEnumerator GoToAndColonizeProcessor(OrderGoToAndColonize order)
	{
		return this.GoToProcessor(order, army => new ArmyGoToAndColonizeInstruction(army, order.ArmyActionName));
	}

	private bool GoToAndExecutePreprocessor(OrderGoToAndExecute order)
	{
		return Databases.GetDatabase<ArmyAction>(false).GetValue(order.ArmyActionName) != null && this.GoToPreprocessor(order);
	}

	private IEnumerator GoToAndExecuteProcessor(OrderGoToAndExecute order)
	{
		return this.GoToProcessor(order, army => new ArmyGoToAndExecuteInstruction(army.GUID, order.ArmyActionName, order.TargetGUID));
	}

	private bool GoToAndAttackPreprocessor(OrderGoToAndAttack order)
	{
		return this.GameEntityRepositoryService.Contains(order.DefenderGUID) && this.GoToPreprocessor(order);
	}

	private IEnumerator GoToAndAttackProcessor(OrderGoToAndAttack order)
	{
		return this.GoToProcessor(order, army => new ArmyGoToAndAttackInstruction(army.GUID, order.DefenderGUID));
	}

	/// <summary>
	/// An army of the empire locks or unlocks a target that can be locked.
	/// </summary>
	private bool LockTargetPreprocessor(OrderLockTarget order)
	{
		IGameEntity target;
		return base.Empire.GetAgency<DepartmentOfDefense>().GetArmy(order.GameEntityGUID) != null && this.GameEntityRepositoryService.TryGetValue(order.TargetGameEntityGUID, out target) && target is ILockableTarget;
	}

	private IEnumerator LockTargetProcessor(OrderLockTarget order)
	{
		IGameEntity target;
		if (this.GameEntityRepositoryService.TryGetValue(order.TargetGameEntityGUID, out target))
		{
			((ILockableTarget)target).Lock(order.GameEntityGUID, order.Locked);
		}
		yield break;
	}

	/// <summary>
	/// Sets the army on its path. On the host, whose empires post through the server, the instruction that the order
	/// makes replaces the army's pending one and starts moving; it stops when the army reaches the end of its path.
	/// </summary>
	private IEnumerator GoToProcessor(OrderGoTo order, System.Func<Army, ArmyGoToInstruction> instruction)
	{
		Army army = base.Empire.GetAgency<DepartmentOfDefense>().GetArmy(order.GameEntityGUID);
		if (army == null)
		{
			yield break;
		}
		this.ArmiesWithPendingGoToInstructions.RemoveAll(pending => pending.ArmyGUID == army.GUID);
		ArmyGoToInstruction armyGoToInstruction = (((global::Empire)base.Empire).PlayerControllers.Server != null) ? instruction(army) : null;
		if (armyGoToInstruction != null)
		{
			armyGoToInstruction.WorldPath = order.WorldPath;
			this.ArmiesWithPendingGoToInstructions.Add(armyGoToInstruction);
			armyGoToInstruction.StartMoving();
		}
		army.SetWorldPathWithEstimatedTimeOfArrival(order.WorldPath, order.EstimatedTimeOfArrival);
		if (this.MoveAlongPath(army))
		{
			this.armiesOnTheirWay.Remove(army);
			this.StopMoving(army);
		}
		else if (!this.armiesOnTheirWay.Contains(army))
		{
			this.armiesOnTheirWay.Add(army);
		}
	}

	private void StopMoving(Army army)
	{
		ArmyGoToInstruction armyGoToInstruction = this.ArmiesWithPendingGoToInstructions.Find(pending => pending.ArmyGUID == army.GUID);
		if (armyGoToInstruction != null)
		{
			this.ArmiesWithPendingGoToInstructions.Remove(armyGoToInstruction);
			armyGoToInstruction.StopMoving();
		}
	}

	private readonly List<Army> armiesOnTheirWay = new List<Army>();
}
