/*
 * Wraps one unit's simulation object for a battle. It holds the unit's battle actions, targeting
 * behaviour weights, per-round states, target and position, and queues report instructions for
 * spawns, target changes, descriptor changes and property changes. Property writes go through
 * SetPropertyBaseValue, which records the value in a SimulationPropertyChangeInstruction.
 * UpdateSimulation later copies those recorded values, capped by any matching Maximum property,
 * into the simulation object. OnRoundBegin resets the round state and calls Spread, which floods
 * outward over passable ground to fill a square grid of ground distances that GetDistanceByGround
 * reads. BattleSimulationTarget holds either a target unit or a fixed position, and its Position
 * follows the unit when one is set.
 */
#region Header

using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion Header

/// <summary>
/// The unit serves as its own pathfinding context provider, so the PathfindingContext returned by
/// Context is built from this unit's battle movement properties.
/// </summary>
[Tag("Battle")]
public class BattleSimulationUnit : SimulationObjectWrapper, IPathfindingContextProvider, IInstructionContainer
{
	/// <summary>
	/// Additive battle actions. AddBattleAction fills this list or BattleActionsOverride depending
	/// on the application method, and RemoveBattleAttack removes from the matching list.
	/// </summary>
	public readonly List<BattleActionUnit> BattleActions = new List<BattleActionUnit>();

	public readonly List<BattleActionGround> BattleActionsGround = new List<BattleActionGround>();

	public readonly List<BattleActionUnit> BattleActionsOverride = new List<BattleActionUnit>();

	public IBattleUnitState UnitAction;

	/// <summary>
	/// Created only when the constructor finds both the pathfinding and world positioning services;
	/// until then it is null.
	/// </summary>
	public List<IBattleUnitState> UnitStates;
	/// <summary>
	/// Pending report instructions for this unit. Several writers keep at most one entry of a kind:
	/// one UnitTargetChangeInstruction, one UnitSpawnInstruction, and one
	/// SimulationPropertyChangeInstruction per property name.
	/// </summary>
	public readonly List<IUnitReportInstruction> ReportInstructions = new List<IUnitReportInstruction>();

	/// <summary>
	/// Radius of the ground-distance grid around the unit. The value Range + 1 (5 here) marks a
	/// cell as not reached within range.
	/// </summary>
	protected readonly int RangeToComputeDistanceToPosition = 4;

	/// <summary>
	/// Additive weights rebuilt by UpdateBattleTargetingUnitBehaviorWeight. The override list
	/// beside it replaces them whenever it holds at least one entry.
	/// </summary>
	protected List<BattleTargetingUnitBehaviorWeight> battleTargetingUnitBehaviorWeights;
	protected List<BattleTargetingUnitBehaviorWeight> battleTargetingUnitBehaviorWeightsOverride;

	protected WorldTransform distanceByGroundAreaWorldTransform;
	/// <summary>
	/// Flattened grid of ground distances, indexed through To2DArrayIndex using
	/// distanceByGroundAreaWorldTransform as origin and distanceToPositionRowLength as row length.
	/// </summary>
	protected List<int> distanceToPosition;
	protected int distanceToPositionRowLength;
	/// <summary>
	/// Relief map read by the Position setter for altitude; the `as` cast yields null when the
	/// atlas map is not a GridMap&lt;sbyte&gt;.
	/// </summary>
	private readonly Cyrotor.Utilities.Maps.GridMap<sbyte> elevationMap;
	private readonly IPathfindingService pathfindingService;
	private readonly Unit unit;
	private readonly IWorldPositionningService worldPositionningService;
	private WorldPosition position;

	private PathfindingContext pathfindingContext;

	/// <summary>
	/// Throws for a null army, unit or atlas; the contender is stored without a check.
	/// </summary>
	public BattleSimulationUnit(SimulationObject simulationObject, BattleSimulationArmy battleSimulationArmy, Unit unit, WorldAtlas worldAtlas, BattleContender contender)
		: base(simulationObject)
	{
		if (battleSimulationArmy == null)
		{
			throw new ArgumentNullException("battleSimulationArmy");
		}
		if (unit == null)
		{
			throw new ArgumentNullException("unit");
		}
		if (worldAtlas == null)
		{
			throw new ArgumentNullException("worldAtlas");
		}
		this.BattleSimulationArmy = battleSimulationArmy;
		this.unit = unit;
		this.elevationMap = worldAtlas.GetMap(WorldAtlas.Maps.Relief) as Cyrotor.Utilities.Maps.GridMap<sbyte>;
		this.battleTargetingUnitBehaviorWeights = new List<BattleTargetingUnitBehaviorWeight>();
		this.battleTargetingUnitBehaviorWeightsOverride = new List<BattleTargetingUnitBehaviorWeight>();
		// The distance grid is a square of side 2 * RangeToComputeDistanceToPosition + 1 cells around
		// the unit. With a range of 4, rows are 9 cells long and the list holds 81 entries.
		this.distanceToPositionRowLength = this.RangeToComputeDistanceToPosition * 2 + 1;
		var listSize = this.distanceToPositionRowLength * this.distanceToPositionRowLength;
		this.distanceToPosition = new List<int>(listSize);
		for (var i = 0; i < listSize; i++)
		{
			// Every cell starts at the "not reached" value until Spread computes real distances.
			this.distanceToPosition.Add(this.RangeToComputeDistanceToPosition + 1);
		}

		var gameService = Services.GetService<IGameService>();
		this.pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		if (this.pathfindingService == null)
		{
			// Returning here, or at the next early return, leaves WorldParameters, UnitStates,
			// Contender, the targeting strategies, and the effect, attacker and targeter lists
			// unset.
			return;
		}

		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		if (this.worldPositionningService == null)
		{
			return;
		}

		this.WorldParameters = this.worldPositionningService.World.WorldParameters;
		this.UnitStates = new List<IBattleUnitState>();
		this.Contender = contender;
		// Current and wanted strategies start equal, so RefreshTargetingStrategy rebuilds the
		// weights only after TargetingStrategyWanted is changed.
		this.TargetingStrategyCurrent = this.TargetingStrategyWanted = this.BattleSimulationArmy.ArmyBattleTargetingStrategy;
		this.BattleEffectContexts = new List<BattleEffectContext>();
		this.Attackers = new List<BattleSimulationUnit>();
		this.Targeters = new List<BattleSimulationUnit>();
	}

	public List<BattleSimulationUnit> Attackers { get; private set; }

	public BattleSimulationArmy BattleSimulationArmy { get; private set; }

	public List<BattleTargetingUnitBehaviorWeight> BattleTargetingUnitBehaviorWeights
	{
		get
		{
			// Override weights take precedence as a whole list; additive weights are used only
			// when no override is present.
			return this.battleTargetingUnitBehaviorWeightsOverride.Count > 0 ? this.battleTargetingUnitBehaviorWeightsOverride : this.battleTargetingUnitBehaviorWeights;
		}
	}

	public BattleContender Contender { get; private set; }

	public List<BattleEffectContext> BattleEffectContexts { get; private set; }

	public bool CanPlayBattleRound
	{
		get
		{
			// The float property is rounded before the test. For example, 0.4 rounds to 0 and
			// gives false, while 0.6 rounds to 1 and gives true.
			return UnityEngine.Mathf.RoundToInt(this.GetCurrentPropertyValue(SimulationProperties.CanPlayBattleRound)) > 0;
		}
	}

	public bool HasUnitStates
	{
		get
		{
			return this.UnitStates.Count > 0;
		}
	}

	public bool HasUnitMainStates
	{
		get
		{
			for (var i = 0; i < this.UnitStates.Count; i++)
			{
				if (this.UnitStates[i].IsMainState)
				{
					return true;
				}
			}

			return false;
		}
	}

	public bool HasUnitActions { get; private set; }

	public bool IsDead
	{
		get
		{
			// Any health at or below float.Epsilon, including tiny positive leftovers, counts as
			// dead.
			return this.GetCurrentPropertyValue(SimulationProperties.Health) <= float.Epsilon;
		}
	}
	public bool IsDefending
	{
		get
		{
			for (var stateIndex = 0; stateIndex < this.UnitStates.Count; stateIndex++)
			{
				// A defense state counts only when it is flagged as an action; IsAttacking below
				// accepts any attack state.
				if (this.UnitStates[stateIndex].IsAction && this.UnitStates[stateIndex] is BattleUnitState_Defense)
				{
					return true;
				}
			}

			return false;
		}
	}

	public bool IsAttacking
	{
		get
		{
			for (var stateIndex = 0; stateIndex < this.UnitStates.Count; stateIndex++)
			{
				if (this.UnitStates[stateIndex] is BattleUnitState_Attack)
				{
					return true;
				}
			}

			return false;
		}
	}

	public bool IsTraversable
	{
		get
		{
			// Dead units are the traversable ones.
			return this.IsDead;
		}
	}

	public WorldOrientation Orientation { get; set; }

	public PathfindingContext Context
	{
		get
		{
			// The context is built once, with no entity GUID. Later reads refresh its movement
			// capacity from this unit instead of rebuilding it.
			if (this.pathfindingContext == null)
			{
				this.pathfindingContext = new PathfindingContext(GameEntityGUID.Zero, null, this, this.GetCurrentPropertyValue(SimulationProperties.BattleMovement), this.GetCurrentPropertyValue(SimulationProperties.BattleMaximumMovement));
			}
			else
			{
				this.pathfindingContext.RefreshMovementCapacity(this);
			}

			// Movement points are refreshed on each read, so callers see the current
			// BattleMovement and BattleMaximumMovement values.
			this.pathfindingContext.RefreshMovementPoint(this.GetCurrentPropertyValue(SimulationProperties.BattleMovement), this.GetCurrentPropertyValue(SimulationProperties.BattleMaximumMovement));

			return this.pathfindingContext;
		}
	}

	public WorldPosition Position
	{
		get
		{
			return this.position;
		}

		set
		{
			this.position = value;

			// Both property writes pass false so that only one UpdateSimulation runs after them. A
			// valid position takes altitude from the relief map and the tile bonus from its
			// district, or 0 when there is no district. An invalid position zeroes both values.
			if (this.position.IsValid)
			{
				var altitude = WorldPositionExtension.GetValue(this.elevationMap, this.position);
				this.SetPropertyBaseValue(SimulationProperties.Altitude, altitude, false);

				var district = this.worldPositionningService.GetDistrict(this.position);
				var battleUnitBonus = district != null ? district.GetPropertyValue(SimulationProperties.BattleUnitBonus) : 0f;
				this.SetPropertyBaseValue(SimulationProperties.TileBonus, battleUnitBonus, false);

				this.UpdateSimulation();
			}
			else
			{
				this.SetPropertyBaseValue(SimulationProperties.Altitude, 0f, false);
				this.SetPropertyBaseValue(SimulationProperties.TileBonus, 0f, false);

				this.UpdateSimulation();
			}
		}
	}

	public BattleSimulationTarget Target { get; private set; }

	public StaticString TargetingStrategyCurrent
	{
		get;
		set;
	}

	public StaticString TargetingStrategyWanted
	{
		get;
		set;
	}

	public List<BattleSimulationUnit> Targeters { get; set; }

	public XmlNamedReference UnitBodyDefinitionReference
	{
		get
		{
			return this.unit.UnitDesign.UnitBodyDefinitionReference;
		}
	}

	public GameEntityGUID UnitGUID
	{
		get
		{
			return this.unit.GUID;
		}
	}

	public int UnitRoundRank { get; set; }

	public WorldParameters WorldParameters { get; private set; }

	public void AddAttacker(BattleSimulationUnit attacker)
	{
		// Duplicates are ignored, so each attacker appears once per round until OnRoundBegin
		// clears the list.
		if (!this.Attackers.Contains(attacker))
		{
			this.Attackers.Add(attacker);
		}
	}

	public void AddBattleAction(BattleActionUnit battleUnitAction, BattleEffect.BattleEffectApplicationMethod applicationMethod)
	{
		if (battleUnitAction == null)
		{
			throw new ArgumentNullException("battleUnitAction");
		}
		// Application methods other than Additive and Override are silently ignored.
		switch (applicationMethod)
		{
			case BattleEffect.BattleEffectApplicationMethod.Additive:
				this.BattleActions.Add(battleUnitAction);
				break;
			case BattleEffect.BattleEffectApplicationMethod.Override:
				this.BattleActionsOverride.Add(battleUnitAction);
				break;
		}
	}

	public void AddBattleAction(BattleActionUnit[] battleUnitActions)
	{
		if (battleUnitActions == null)
		{
			throw new ArgumentNullException("battleUnitActions");
		}
		for (var index = 0; index < battleUnitActions.Length; index++)
		{
			var battleAction = battleUnitActions[index];
			// Each array entry is added as additive; none goes to the override list.
			this.AddBattleAction(battleAction, BattleEffect.BattleEffectApplicationMethod.Additive);
		}
	}

	public void AddBattleActionGround(BattleActionGround battleActionGround)
	{
		if (battleActionGround == null)
		{
			throw new ArgumentNullException("battleActionGround");
		}
		this.BattleActionsGround.Add(battleActionGround);
	}

	public void AddBattleTargetingUnitBehaviorWeight(BattleTargetingUnitBehaviorWeight battleTargetingUnitBehaviorWeight, BattleEffect.BattleEffectApplicationMethod applicationMethod)
	{
		switch (applicationMethod)
		{
			case BattleEffect.BattleEffectApplicationMethod.Additive:
				// Duplicate weights are ignored in both lists.
				if (!this.battleTargetingUnitBehaviorWeights.Contains(battleTargetingUnitBehaviorWeight))
				{
					this.battleTargetingUnitBehaviorWeights.Add(battleTargetingUnitBehaviorWeight);
				}
				break;
			case BattleEffect.BattleEffectApplicationMethod.Override:
				if (!this.battleTargetingUnitBehaviorWeightsOverride.Contains(battleTargetingUnitBehaviorWeight))
				{
					this.battleTargetingUnitBehaviorWeightsOverride.Add(battleTargetingUnitBehaviorWeight);
				}
				break;
		}
	}

	public void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
	{
		base.AddDescriptor(descriptor, false);

		// A pending Remove for the same descriptor cancels out against this add. That instruction
		// is dropped and nothing new is queued, so a remove followed by an add in one round
		// reports no change.
		for (var i = 0; i < this.ReportInstructions.Count; i++)
		{
			var instruction = this.ReportInstructions[i];
			if (instruction is SimulationDescriptorChangeInstruction
				&& (instruction as SimulationDescriptorChangeInstruction).DescriptorReference == descriptor.Name
				&& (instruction as SimulationDescriptorChangeInstruction).InstructionAction == SimulationDescriptorChangeInstruction.Action.Remove)
			{
				this.ReportInstructions.RemoveAt(i);
				return;
			}
		}

		var descriptorChangeInstruction = new SimulationDescriptorChangeInstruction(this.UnitGUID)
		{
			DescriptorReference = new SimulationDescriptorReference(descriptor.Name),
			InstructionAction = SimulationDescriptorChangeInstruction.Action.Add
		};

		this.ReportInstructions.Add(descriptorChangeInstruction);
	}

	public void AddBattleEffectContext(BattleEffectContext battleEffect)
	{
		if (battleEffect == null)
		{
			return;
		}

		// The Contains check keeps the Finished handler from being subscribed twice. The handler
		// then removes the context on its own when it finishes.
		if (!this.BattleEffectContexts.Contains(battleEffect))
		{
			this.BattleEffectContexts.Add(battleEffect);
			battleEffect.BattleEffectContextFinished += this.BattleEffectContext_Finished;
		}
	}

	public void AddTargeter(BattleSimulationUnit targeter)
	{
		if (!this.Targeters.Contains(targeter))
		{
			this.Targeters.Add(targeter);
		}
	}

	public void AddUnitState(IBattleUnitState stateToAdd)
	{
		this.UnitStates.Add(stateToAdd);
		// Adding a non-action state leaves HasUnitActions as it was; only ClearUnitStates and
		// RemoveUnitState lower it.
		if (stateToAdd.IsAction)
		{
			this.HasUnitActions = true;
		}
	}

	/// <summary>
	/// An instruction of the unit's battle actions and effects joins the unit's report of the round.
	/// </summary>
	public void ReportInstruction(IUnitReportInstruction instruction)
	{
		this.ReportInstructions.Add(instruction);
	}

	public void ClearUnitStates()
	{
		this.UnitStates.Clear();
		this.HasUnitActions = false;
	}

	public float GetCurrentPropertyValue(string propertyName)
	{
		return this.GetPropertyValue(propertyName);
	}

	public int GetDistanceByGround(WorldPosition position)
	{
		// Positions outside the grid give Range + 1, the same value as cells the flood never
		// reached. For example, a cell three passable steps away gives 3, and a cell six cells
		// away gives 5.
		var index = position.To2DArrayIndex(this.distanceByGroundAreaWorldTransform, this.distanceToPositionRowLength);
		if (index >= 0 && index < this.distanceToPosition.Count)
		{
			return this.distanceToPosition[index];
		}

		return this.RangeToComputeDistanceToPosition + 1;
	}

	public IBattleUnitState GetUnitActionByType(Type actionType)
	{
		for (var i = 0; i < this.UnitStates.Count; i++)
		{
			// Returns the first state whose type is actionType or derives from it, or null when
			// none does.
			if (actionType.IsAssignableFrom(this.UnitStates[i].GetType()))
			{
				return this.UnitStates[i];
			}
		}

		return null;
	}

	public BattleEffects.TargetFlags GetUnitFlags(BattleSimulationUnit referenceUnit, BattleSimulationTarget[] targets)
	{
		if (referenceUnit == null)
		{
			throw new ArgumentNullException("referenceUnit");
		}
		// Starts from All and ORs in one group flag, one life flag, and optional class, target and
		// initiator flags.
		var result = BattleEffects.TargetFlags.All;

		if (referenceUnit.BattleSimulationArmy.Group == this.BattleSimulationArmy.Group)
		{
			result |= BattleEffects.TargetFlags.SameGroup;
		}
		else
		{
			result |= BattleEffects.TargetFlags.EnemyGroup;
		}

		var unitClass = this.GetDescriptorFromType("UnitClass");
		var targetUnitClass = referenceUnit.GetDescriptorFromType("UnitClass");
		// SameClass needs both units to carry a UnitClass descriptor and those descriptors to be
		// equal; a missing descriptor on either side gives no flag.
		if (unitClass != null && targetUnitClass != null && unitClass == targetUnitClass)
		{
			result |= BattleEffects.TargetFlags.SameClass;
		}

		// Target is set when any entry of targets holds a unit with this unit's GUID;
		// position-only targets never match.
		if (targets != null && Array.Exists(targets, (target) => target.Unit != null && target.Unit.UnitGUID == this.UnitGUID))
		{
			result |= BattleEffects.TargetFlags.Target;
		}

		if (this.UnitGUID == referenceUnit.UnitGUID)
		{
			result |= BattleEffects.TargetFlags.Initiator;
		}

		if (this.IsDead)
		{
			result |= BattleEffects.TargetFlags.Dead;
		}
		else
		{
			result |= BattleEffects.TargetFlags.Alive;
		}

		return result;
	}

	public BattleSimulationTarget GetUnitTarget()
	{
		// Order of precedence: an attack state's target, then the unit of the first strike-back on
		// a defense state, then the stored Target.
		var actionState = this.GetUnitActionByType(typeof(BattleUnitState_Attack)) as BattleUnitState_Attack;
		if (actionState != null)
		{
			return actionState.Target;
		}

		var defenseState = this.GetUnitActionByType(typeof(BattleUnitState_Defense)) as BattleUnitState_Defense;
		if (defenseState != null)
		{
			if (defenseState.StrikeBacks != null && defenseState.StrikeBacks.Count >= 1)
			{
				return new BattleSimulationTarget(defenseState.StrikeBacks[0].Attack.Unit);
			}
			else
			{
				return this.Target;
			}
		}

		return this.Target;
	}

	public BattleEffectContext GetContextFromBattleEffect(BattleEffect battleEffect)
	{
		for (var i = 0; i < this.BattleEffectContexts.Count; i++)
		{
			// Contexts are matched by effect name, and the first match wins.
			if (this.BattleEffectContexts[i].BattleEffectName == battleEffect.Name)
			{
				return this.BattleEffectContexts[i];
			}
		}

		return null;
	}

	public void InterruptBattleAction(BattleAction battleAction, IInstructionContainer instructionContainer)
	{
		// Unfreezes the context of each effect in each effect group of the action; effects without
		// a context on this unit are skipped.
		for (var a = 0; a < battleAction.BattleEffects.Length; a++)
		{
			var battleEffects = battleAction.BattleEffects[a];
			for (var b = 0; b < battleEffects.BattleEffectList.Length; b++)
			{
				var context = this.GetContextFromBattleEffect(battleEffects.BattleEffectList[b]);
				if (context != null)
				{
					this.UnfreezeBattleEffectContext(context, instructionContainer);
				}
			}
		}
	}

	public bool IsAlliedWith(BattleSimulationUnit unit)
	{
		// Units are allied when their armies share a ContenderGUID; if either army is null the
		// result is false.
		if (this.BattleSimulationArmy != null && unit.BattleSimulationArmy != null)
		{
			return this.BattleSimulationArmy.ContenderGUID == unit.BattleSimulationArmy.ContenderGUID;
		}

		return false;
	}

	public void OnRoundBegin()
	{
		// Per-round reset. The target and states are cleared, the targeting strategy is refreshed,
		// then Spread recomputes ground distances from the current position.
		this.Target = default(BattleSimulationTarget);

		this.ClearUnitStates();
		this.RefreshTargetingStrategy();
		this.Spread();

		this.Refresh();
		// SpentBattleMovement is zeroed between two refreshes, and this call also runs
		// UpdateSimulation through its default argument.
		this.SetPropertyBaseValue(SimulationProperties.SpentBattleMovement, 0f);
		this.Refresh();

		// Attacker and targeter links last for a single round only.
		this.Attackers.Clear();
		this.Targeters.Clear();
	}

	public void OnRoundEnd()
	{
		this.UpdateSimulation();
	}

	public void RefreshTargetingStrategy()
	{
		// The weights are rebuilt only when the wanted strategy differs from the current one.
		if (this.TargetingStrategyCurrent != this.TargetingStrategyWanted)
		{
			this.TargetingStrategyCurrent = this.TargetingStrategyWanted;
			this.UpdateBattleTargetingUnitBehaviorWeight();
		}
	}

	public void RemoveBattleActionGround(BattleActionGround battleActionGround)
	{
		this.BattleActionsGround.Remove(battleActionGround);
	}

	public void RemoveBattleAttack(BattleActionUnit battleUnitAction, BattleEffect.BattleEffectApplicationMethod applicationMethod)
	{
		// Any method other than Override removes from the additive BattleActions list.
		if (applicationMethod == BattleEffect.BattleEffectApplicationMethod.Override)
		{
			this.BattleActionsOverride.Remove(battleUnitAction);
		}
		else
		{
			this.BattleActions.Remove(battleUnitAction);
		}
	}

	public void RemoveBattleTargetingUnitBehaviorWeight(BattleTargetingUnitBehaviorWeight battleTargetingUnitBehaviorWeight, BattleEffect.BattleEffectApplicationMethod applicationMethod)
	{
		switch (applicationMethod)
		{
			case BattleEffect.BattleEffectApplicationMethod.Additive:
				this.battleTargetingUnitBehaviorWeights.Remove(battleTargetingUnitBehaviorWeight);
				break;
			case BattleEffect.BattleEffectApplicationMethod.Override:
				this.battleTargetingUnitBehaviorWeightsOverride.Remove(battleTargetingUnitBehaviorWeight);
				break;
		}
	}

	public void RemoveBattleEffectContext(BattleEffectContext battleEffect)
	{
		this.BattleEffectContexts.Remove(battleEffect);
		// Unsubscribing here keeps the finished context from calling back into this unit.
		battleEffect.BattleEffectContextFinished -= this.BattleEffectContext_Finished;
	}

	public void RemoveUnitState(IBattleUnitState stateToRemove)
	{
		if (this.UnitStates.Remove(stateToRemove))
		{
			// HasUnitActions is recounted only when the removed state was a defense or an action;
			// it stays true if any remaining state is an action.
			if (stateToRemove is BattleUnitState_Defense || stateToRemove.IsAction)
			{
				var check = false;
				for (var i = 0; i < this.UnitStates.Count; i++)
				{
					if (this.UnitStates[i].IsAction)
					{
						check |= true;
					}
				}

				this.HasUnitActions = check;
			}
		}
	}

	public void RemoveDescriptor(SimulationDescriptor descriptor)
	{
		base.RemoveDescriptor(descriptor);

		// Mirror of AddDescriptor: a pending Add for the same descriptor is dropped instead of
		// queuing a Remove.
		for (var i = 0; i < this.ReportInstructions.Count; i++)
		{
			var instruction = this.ReportInstructions[i];
			if (instruction is SimulationDescriptorChangeInstruction
				&& (instruction as SimulationDescriptorChangeInstruction).DescriptorReference == descriptor.Name
				&& (instruction as SimulationDescriptorChangeInstruction).InstructionAction == SimulationDescriptorChangeInstruction.Action.Add)
			{
				this.ReportInstructions.RemoveAt(i);
				return;
			}
		}

		var descriptorChangeInstruction = new SimulationDescriptorChangeInstruction(this.UnitGUID)
		{
			DescriptorReference = new SimulationDescriptorReference(descriptor.Name),
			InstructionAction = SimulationDescriptorChangeInstruction.Action.Remove
		};

		this.ReportInstructions.Add(descriptorChangeInstruction);
	}

	public void ResetBattleMorale()
	{
		// Both morale values are zeroed without updating, then a single UpdateSimulation applies
		// them.
		this.SetPropertyBaseValue(SimulationProperties.BattleMoraleCumulated, 0f, false);
		this.SetPropertyBaseValue(SimulationProperties.BattleMorale, 0f, false);
		this.UpdateSimulation();
	}

	public void SetPropertyBaseValue(StaticString propertyName, float value, bool updateSimulation = true)
	{
		var battleSimulationProperty = base.SimulationObject.GetProperty(propertyName);

		// At most one property change instruction is kept per property name, and a later call
		// overwrites its value. The new value reaches the simulation object only through
		// UpdateSimulation, so with updateSimulation false it stays pending. For example, calling
		// Altitude with 3 and then with 5 queues a single instruction with value 5.
		var reportedInstruction = this.ReportInstructions.Find(delegate (IUnitReportInstruction instruction)
		{
			if (instruction is SimulationPropertyChangeInstruction)
			{
				return (instruction as SimulationPropertyChangeInstruction).PropertyName == propertyName;
			}
			return false;
		}) as SimulationPropertyChangeInstruction;

		if (reportedInstruction == null)
		{
			reportedInstruction = new SimulationPropertyChangeInstruction(this.UnitGUID) { PropertyName = propertyName };
			this.ReportInstructions.Add(reportedInstruction);
		}

		reportedInstruction.Value = value;

		if (updateSimulation)
		{
			this.UpdateSimulation();
		}

		// When the simulation was updated above, this test reads the newly applied health.
		if (this.IsDead)
		{
			// A unit found dead asks its army to refresh its attachment.
			this.BattleSimulationArmy.RefreshAttachment(this);
		}
	}

	public void SetTargetingIntention(UnitTargetingIntention intention)
	{
		// The intention is stored on the contender and also reported as an instruction.
		this.Contender.SetTargetingIntentionForUnit(this.UnitGUID, intention);

		var instruction = new UnitTargetingIntentionChangedInstruction(this.UnitGUID, intention);
		this.ReportInstructions.Add(instruction);
	}

	public void SetTarget(BattleSimulationUnit target)
	{
		if (target == null)
		{
			throw new ArgumentNullException();
		}

		this.Target = new BattleSimulationTarget(target);

		// Removing older target changes first keeps only the latest target in the report.
		this.ReportInstructions.RemoveAll((match) => match is UnitTargetChangeInstruction);
		var instruction = new UnitTargetChangeInstruction(this.UnitGUID, target.UnitGUID);
		this.ReportInstructions.Add(instruction);
	}

	public void SetTarget(WorldPosition targetedPosition)
	{
		this.Target = new BattleSimulationTarget(targetedPosition);

		this.ReportInstructions.RemoveAll((match) => match is UnitTargetChangeInstruction);
		var instruction = new UnitTargetChangeInstruction(this.UnitGUID, targetedPosition);
		this.ReportInstructions.Add(instruction);
	}

	public void Spawn(WorldPosition spawnPosition)
	{
		this.Position = spawnPosition;

		// Only the latest spawn stays in the report, and the Position setter has already refreshed
		// altitude and tile bonus.
		this.ReportInstructions.RemoveAll((reportedInstruction) => reportedInstruction is UnitSpawnInstruction);
		var instruction = new UnitSpawnInstruction(this.UnitGUID) { SpawnPosition = spawnPosition };
		this.ReportInstructions.Add(instruction);
	}

	public void Spread()
	{
		// The grid origin sits Range cells back on both axes, in the contender's orientation. With
		// a range of 4, local offsets -4 to 4 fall inside the grid.
		var transform = new WorldTransform(this.position, this.BattleSimulationArmy.Contender.WorldOrientation);
		var topLeftPosition = transform.LocalToWorld(new WorldPosition(-this.RangeToComputeDistanceToPosition, -this.RangeToComputeDistanceToPosition));
		this.distanceByGroundAreaWorldTransform = new WorldTransform(topLeftPosition, this.BattleSimulationArmy.Contender.WorldOrientation);

		// The grid is reset to the "not reached" value on each call, so distances from a previous
		// position do not linger.
		var listSize = this.distanceToPositionRowLength * this.distanceToPositionRowLength;
		this.distanceToPosition.Clear();
		for (var i = 0; i < listSize; i++)
		{
			this.distanceToPosition.Add(this.RangeToComputeDistanceToPosition + 1);
		}

		// The unit's own cell passes the passability test by identity and is seeded with distance
		// 0 before the flood starts.
		this.UpdateDistanceToPosition(this.position, this.position, 0);
		this.Spread(this.position, this.position, 0);
	}

	public void Spread(WorldPosition previousPosition, WorldPosition currentPosition, int currentDistance)
	{
		// The unit's own cell always expands; other cells need a passable ground transition from
		// the cell they were reached from. Expansion stops at the range, so with range 4 the cells
		// at distance 4 are recorded but never expand.
		if (currentPosition == this.position || this.pathfindingService.IsTransitionPassable(previousPosition, currentPosition, PathfindingMovementCapacity.Ground, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI))
		{
			if (currentDistance < this.RangeToComputeDistanceToPosition)
			{
				var neighbours = currentPosition.GetNeighbours(this.WorldParameters);
				var newCurrentDistance = currentDistance + 1;
				// All neighbours are updated first, then only those whose distance improved are
				// expanded.
				var neighboursFlags = new List<bool>();
				foreach (var neighbour in neighbours)
				{
					neighboursFlags.Add(this.UpdateDistanceToPosition(currentPosition, neighbour, newCurrentDistance));
				}

				for (var i = 0; i < neighbours.Count; i++)
				{
					// A cell reached again by a shorter path is expanded again and passes the
					// shorter distance on. A cell reached at an equal or longer distance stops the
					// recursion.
					if (neighboursFlags[i])
					{
						this.Spread(currentPosition, neighbours[i], newCurrentDistance);
					}
				}
			}
		}
	}

	public override string ToString()
	{
		// The text is built from the army group and the unit's Name.
		return string.Format("Army{0}.{1}.", this.BattleSimulationArmy.Group, this.Name);
	}

	public void UpdateBattleTargetingUnitBehaviorWeight()
	{
		// Only the additive list is rebuilt; the override list is left as it is. Each early return
		// below leaves the additive list empty.
		this.battleTargetingUnitBehaviorWeights.Clear();

		var unitDatabase = Databases.GetDatabase<UnitBodyDefinition>(false);
		var battleTargetingUnitBehaviorWeightDatabase = Databases.GetDatabase<BattleTargetingUnitBehaviorWeight>(false);

		UnitBodyDefinition unitDefinition;
		if (!unitDatabase.TryGetValue(this.UnitBodyDefinitionReference, out unitDefinition))
		{
			return;
		}

		if (unitDefinition.UnitBodyBattleParameters == null)
		{
			return;
		}

		if (unitDefinition.UnitBodyBattleParameters.BattleTargetingUnitBehaviorWeightsReferences == null || unitDefinition.UnitBodyBattleParameters.BattleTargetingUnitBehaviorWeightsReferences.Length == 0)
		{
			return;
		}

		var strategy = this.TargetingStrategyCurrent;
		// Falls back to the army's strategy when no current strategy is set.
		if (strategy == null)
		{
			strategy = this.BattleSimulationArmy.ArmyBattleTargetingStrategy;
		}

		// References missing from the database are skipped, and only weights whose MatchStrategy
		// accepts the strategy are kept.
		foreach (var behaviorReference in unitDefinition.UnitBodyBattleParameters.BattleTargetingUnitBehaviorWeightsReferences)
		{
			BattleTargetingUnitBehaviorWeight behaviorWeight;
			if (battleTargetingUnitBehaviorWeightDatabase.TryGetValue(behaviorReference, out behaviorWeight))
			{
				if (behaviorWeight.MatchStrategy(strategy))
				{
					this.battleTargetingUnitBehaviorWeights.Add(behaviorWeight);
				}
			}
		}
	}

	public bool UpdateDistanceToPosition(WorldPosition previousPosition, WorldPosition position, int currentDistance)
	{
		if (position == this.position || this.pathfindingService.IsTransitionPassable(previousPosition, position, PathfindingMovementCapacity.Ground, PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI))
		{
			var index = position.To2DArrayIndex(this.distanceByGroundAreaWorldTransform, this.distanceToPositionRowLength);
			// The distance is written only inside the grid and only when strictly smaller, and the
			// returned true is what tells Spread to keep expanding.
			if (index >= 0 && index < this.distanceToPosition.Count && this.distanceToPosition[index] > currentDistance)
			{
				this.distanceToPosition[index] = currentDistance;
				return true;
			}
		}

		return false;
	}

	public void UpdateSimulation()
	{
		// Refreshing first makes the Maximum properties current before they are used as caps.
		this.Refresh();

		for (var i = 0; i < this.ReportInstructions.Count; i++)
		{
			var instruction = this.ReportInstructions[i];
			var propertyChangeInstruction = instruction as SimulationPropertyChangeInstruction;
			if (propertyChangeInstruction == null)
			{
				continue;
			}

			var propertyName = propertyChangeInstruction.PropertyName;
			var maximumPropertyName = "Maximum" + propertyName;

			// Each pending value is capped by the property named "Maximum" plus its name, when
			// that property exists. The cap also rewrites the instruction itself: a Health value
			// of 120 with MaximumHealth 100 becomes 100 in both the instruction and the base
			// value.
			if (this.HasProperty(maximumPropertyName))
			{
				propertyChangeInstruction.Value = UnityEngine.Mathf.Min(propertyChangeInstruction.Value, base.SimulationObject.GetPropertyValue(maximumPropertyName));
			}

			base.SimulationObject.SetPropertyBaseValue(propertyName, propertyChangeInstruction.Value);
		}

		// A second refresh propagates the newly written base values.
		this.Refresh();
	}

	private void UnfreezeBattleEffectContext(BattleEffectContext context, IInstructionContainer instructionContainer)
	{
		if (context != null)
		{
			context.SetIsFrozen(false, instructionContainer);
		}
	}

	private void BattleEffectContext_Finished(object sender, EventArgs args)
	{
		// A finished context is removed, which also unsubscribes this handler.
		if (sender is BattleEffectContext)
		{
			var battleEffectContext = sender as BattleEffectContext;
			this.RemoveBattleEffectContext(battleEffectContext);
		}
	}
}

/// <summary>
/// Targets compare equal by position only, so a unit standing at a cell equals a position target on
/// that same cell. GetHashCode follows the same position.
/// </summary>
public struct BattleSimulationTarget : IEquatable<BattleSimulationTarget>
{
	private WorldPosition position;

	public BattleSimulationTarget(BattleSimulationUnit target)
		: this()
	{
		if (target == null)
		{
			throw new ArgumentNullException("target");
		}
		this.Unit = target;
		this.Neighbours = null;
	}

	public BattleSimulationTarget(WorldPosition position)
		: this()
	{
		this.Unit = null;
		this.position = position;
		this.Neighbours = null;
	}

	public List<WorldPosition> Neighbours { get; set; }

	public BattleSimulationUnit Unit { get; private set; }

	public WorldPosition Position
	{
		get
		{
			// With a unit set, the position follows the unit's current position instead of a
			// stored copy.
			if (this.Unit != null)
			{
				return this.Unit.Position;
			}

			return this.position;
		}
	}

	public bool Equals(BattleSimulationTarget other)
	{
		return this.Position == other.Position;
	}

	public override int GetHashCode()
	{
		if (this.Unit != null)
		{
			return this.Unit.Position.GetHashCode();
		}

		return this.position.GetHashCode();
	}
}
