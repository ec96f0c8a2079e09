/*
 * Decides which battle actions a unit may use and fills a battle state's action list with them.
 * GetAvailableActions picks the unit's override actions when there are any, and its regular
 * actions otherwise. It keeps those whose type flags match and whose prerequisites pass
 * (IsAvailable), then sorts them by ascending priority. Attack turns the unit toward its target
 * and builds an attack state. It then fills that state through InitAttackStateUnitActions, which
 * rolls one critical result for all actions and drops attacks that fail IsAttackAvailable's range
 * and terrain checks.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Utilities.Maps;
using Cyrotor.Xml;

public class BattleUnitActionController : IDisposable
{
	#region Constructors

	public BattleUnitActionController(BattleSimulation battleSimulation, IPathfindingService pathfindingService, IWorldPositionningService worldPositionningService, WorldAtlas worldAtlas)
	{
		this.worldAtlas = worldAtlas;
		this.battleSimulation = battleSimulation;
		this.pathfindingService = pathfindingService;
		this.worldPositionningService = worldPositionningService;
		// The height map is fetched once here and read later by the Range terrain check in
		// IsAttackAvailable.
		this.heightMap = this.worldAtlas.GetMap(WorldAtlas.Maps.Height) as GridMap<sbyte>;
	}

	~BattleUnitActionController()
	{
		this.Dispose(false);
	}

	#endregion

	#region Methods

	public bool IsAvailable(BattleActionUnit unitAction, BattleSimulationUnit unit)
	{
		if (unitAction == null)
		{
			throw new ArgumentNullException("unitAction");
		}
		if (unit == null)
		{
			throw new ArgumentNullException("unit");
		}
		if (unitAction.Prerequisites == null)
		{
			return true;
		}
		InterpreterContext interpreterContext = new InterpreterContext(unit.SimulationObject);
		// Target is registered only when the unit has a target unit, so prerequisites can refer to
		// Target only in that case.
		if (unit.Target.Unit != null)
		{
			interpreterContext.Register("Target", unit.Target.Unit.SimulationObject);
		}
		// Null prerequisites are skipped and the first failing one rejects the action, so an empty
		// array makes the action available.
		for (int i = 0; i < unitAction.Prerequisites.Length; i++)
		{
			Prerequisite prerequisite = unitAction.Prerequisites[i];
			if (prerequisite != null)
			{
				if (!prerequisite.Check(interpreterContext))
				{
					return false;
				}
			}
		}
		return true;
	}

	public bool IsAttackAvailable(BattleActionUnit unitAction, BattleSimulationUnit unit, BattleSimulationTarget target)
	{
		if (unitAction == null)
		{
			throw new ArgumentNullException("unitAction");
		}
		if (unit == null)
		{
			throw new ArgumentNullException("unit");
		}
		// BattleRange is truncated toward zero, so 2.9 becomes 2 and a target at distance 3 is
		// rejected.
		int battleRange = (int)Math.Truncate((double)unit.GetPropertyValue(SimulationProperties.BattleRange));
		int distance = this.worldPositionningService.GetDistance(unit.Position, target.Position);
		if (distance > battleRange)
		{
			return false;
		}
		// Past the previous check distance is never above battleRange, so effectiveDistance equals distance; for
		// example, BattleRange 3, distance 2 and action Range 1 is rejected here.
		int effectiveDistance = Math.Min(battleRange, distance);
		if (effectiveDistance > unitAction.Range)
		{
			return false;
		}
		if (unitAction.TerrainConsideration == BattleActionUnit.TerrainConsiderationMethod.PassableTransition)
		{
			// An infinite transition cost means the unit cannot pass from its tile to the
			// target's. Armies, cities, borders, fog, zones of control and points of interest are
			// all ignored, so the terrain alone decides.
			if (float.IsPositiveInfinity(this.pathfindingService.GetTransitionCost(unit.Position, target.Position, unit, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI, null)))
			{
				return false;
			}
		}
		else if (unitAction.TerrainConsideration == BattleActionUnit.TerrainConsiderationMethod.Range)
		{
			// The height difference is the target's height minus the unit's, so attacking downhill
			// gives a negative value that never rejects. For example, at distance 2, unit height 0
			// and target height 3 fail because 2 < 3.
			int heightDifference = (int)(this.heightMap.GetValue(target.Position) - this.heightMap.GetValue(unit.Position));
			if (distance < heightDifference)
			{
				return false;
			}
		}
		return true;
	}

	public void InitStateUnitActions(IBattleUnitState state, BattleSimulationUnit unit, BattleActionUnit.ActionType actionType)
	{
		IEnumerable<BattleUnitActionController.UnitAction> availableActions = this.GetAvailableActions(unit, actionType);
		foreach (BattleUnitActionController.UnitAction unitAction in availableActions)
		{
			// Actions added here are never marked critical and get no range check.
			state.UnitStateBattleActions.Add(new BattleUnitState.StateBattleAction(unitAction.BattleAction, unitAction.BattleAction.BattleEffects, false, false, null));
		}
	}

	public void InitAttackStateUnitActions(IBattleUnitState state, BattleSimulationUnit unit, BattleSimulationTarget target, BattleActionUnit.ActionType actionType)
	{
		float propertyValue = unit.GetPropertyValue(SimulationProperties.Critical);
		// Computes Critical / (Critical + 100). For example, Critical 50 gives 50 * 100 / 150 /
		// 100 ≈ 0.333, and Critical 0 gives 0.
		float criticalChance = propertyValue * 100f / (propertyValue + 100f) / 100f;
		// One roll per call, so every action added to this state shares the same critical result.
		bool isCritical = this.battleSimulation.BattleSimulationRandom.NextDouble() <= (double)criticalChance;
		IEnumerable<BattleUnitActionController.UnitAction> availableActions = this.GetAvailableActions(unit, actionType);
		foreach (BattleUnitActionController.UnitAction unitAction in availableActions)
		{
			// Range and terrain are checked only for the Attack type; other action types are added
			// whenever they are available.
			if (actionType == BattleActionUnit.ActionType.Attack && !this.IsAttackAvailable(unitAction.BattleAction, unit, target))
			{
				continue;
			}
			state.UnitStateBattleActions.Add(new BattleUnitState.StateBattleAction(unitAction.BattleAction, unitAction.BattleAction.BattleEffects, false, isCritical, null));
		}
	}

	public BattleUnitState_Attack Attack(BattleSimulationUnit unit, BattleSimulationTarget target, BattleActionUnit.ActionType actionType)
	{
		// The orientation is stored on the state and also written onto the unit itself before the
		// actions are filled in.
		WorldOrientation orientation = this.worldPositionningService.GetOrientation(unit.Position, target.Position);
		BattleUnitState_Attack battleUnitState_Attack = new BattleUnitState_Attack(unit);
		battleUnitState_Attack.Target = target;
		battleUnitState_Attack.Orientation = orientation;
		unit.Orientation = orientation;
		this.InitAttackStateUnitActions(battleUnitState_Attack, unit, target, actionType);
		return battleUnitState_Attack;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	public IEnumerable<BattleUnitActionController.UnitAction> GetAvailableActions(BattleSimulationUnit unit, BattleActionUnit.ActionType actionType)
	{
		if (unit == null)
		{
			throw new ArgumentNullException("unit");
		}
		List<BattleUnitActionController.UnitAction> unitActions = new List<BattleUnitActionController.UnitAction>();
		// A non-empty override list replaces the regular actions entirely; the two lists are never
		// merged.
		if (unit.BattleActionsOverride.Count != 0)
		{
			for (int i = 0; i < unit.BattleActionsOverride.Count; i++)
			{
				BattleActionUnit battleActionUnit = unit.BattleActionsOverride[i];
				// Types are bit flags, so an action matches when it shares any bit with the
				// requested actionType.
				if ((battleActionUnit.Type & actionType) != BattleActionUnit.ActionType.None)
				{
					if (this.IsAvailable(battleActionUnit, unit))
					{
						unitActions.Add(new BattleUnitActionController.UnitAction(battleActionUnit, unit));
					}
				}
			}
		}
		else
		{
			for (int j = 0; j < unit.BattleActions.Count; j++)
			{
				BattleActionUnit battleActionUnit2 = unit.BattleActions[j];
				if ((battleActionUnit2.Type & actionType) != BattleActionUnit.ActionType.None)
				{
					if (this.IsAvailable(battleActionUnit2, unit))
					{
						unitActions.Add(new BattleUnitActionController.UnitAction(battleActionUnit2, unit));
					}
				}
			}
		}
		if (unitActions.Count > 1)
		{
			// Lower Priority values come first. List.Sort is not stable, so actions with equal
			// priority may end up in any order.
			unitActions.Sort((BattleUnitActionController.UnitAction left, BattleUnitActionController.UnitAction right) => left.BattleAction.Priority.CompareTo(right.BattleAction.Priority));
		}
		return unitActions;
	}

	protected virtual void Dispose(bool disposing)
	{
		// The finalizer and Dispose() both do the same thing here, which is to clear the effects
		// list.
		this.successfulAttackEffects.Clear();
	}

	#endregion

	#region Fields

	private readonly List<BattleEffects> successfulAttackEffects = new List<BattleEffects>();

	private readonly IWorldPositionningService worldPositionningService;

	private readonly IPathfindingService pathfindingService;

	private readonly WorldAtlas worldAtlas;

	private readonly BattleSimulation battleSimulation;

	private readonly GridMap<sbyte> heightMap;

	#endregion

	#region Nested Types

	/// <summary>
	/// Pairs an available action with the unit that will perform it, as returned by
	/// GetAvailableActions.
	/// </summary>
	public class UnitAction
	{
		#region Constructors

		public UnitAction(BattleActionUnit battleAction, BattleSimulationUnit unit)
		{
			this.BattleAction = battleAction;
			this.Unit = unit;
		}

		#endregion

		#region Properties

		public BattleSimulationUnit Unit { get; set; }

		public BattleActionUnit BattleAction { get; set; }

		#endregion
	}

	#endregion
}
