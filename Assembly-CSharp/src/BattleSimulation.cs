/*
 * The server's battle engine for one encounter: one BattleSimulationArmy a contender and one
 * BattleSimulationUnit a unit, each on a copy of its unit's simulation object. A round lets the
 * living units act by initiative: each one attacks its target (the nearest living enemy unless it
 * keeps a living one), the attack's strength from the attacker's Attack (x1.5 on a critical, rolled
 * on Critical / (Critical + 100)) wears the target's Defense down first and the rest its Health.
 * A target farther than the unit's BattleRange (truncated) is out of reach: the unit first walks
 * toward it over the battle's tiles (the contenders' deployment areas and the tiles around them),
 * around the other living units, as far as its BattleMovement takes it, and attacks if it then
 * stands in range; the round reports the move (UnitActionMoveInstruction).
 * Each round gives a RoundReport of the units' states and their net changes. A user battle action that a
 * contender plays goes through its periods (incantation, duration, cooldown) from the next round on, one
 * context a unit of the initiators' body, its effects run by the battle action controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Random = Cyrotor.Utilities.Random;

/// <summary>
/// Plays the rounds of a <see cref="BattleEncounter"/> for a <see cref="BattleController"/>.
/// </summary>
public class BattleSimulation : IDisposable
{
	public const int UnitStateInvalidID = -1;

	public const float CriticalFactor = 1.5f;

	private readonly List<BattleSimulationArmy> armies = new List<BattleSimulationArmy>();

	private readonly List<BattleSimulationUnit> units = new List<BattleSimulationUnit>();

	private readonly List<SimulationDescriptor> appliedDescriptors = new List<SimulationDescriptor>();

	private readonly List<IContenderReportInstruction> contenderInstructions = new List<IContenderReportInstruction>();

	private readonly List<KeyValuePair<BattleSimulationUnit, BattleActionContext>> battleActionContexts = new List<KeyValuePair<BattleSimulationUnit, BattleActionContext>>();

	private readonly BattleActionController battleActionController;

	private readonly WorldArea battleArea;

	private readonly IPathfindingService pathfindingService;

	private readonly IWorldPositionningService worldPositionningService;

	public BattleSimulation(World world, BattleEncounter encounter, Random random)
	{
		if (encounter == null)
		{
			throw new ArgumentNullException("encounter");
		}
		this.BattleSimulationRandom = random;
		this.battleActionController = new BattleActionController(this);
		IGameService gameService = Services.GetService<IGameService>();
		this.pathfindingService = gameService.Game.Services.GetService<IPathfindingService>();
		this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
		List<WorldPosition> deployedArea = new List<WorldPosition>();
		for (int contenderIndex = 0; contenderIndex < encounter.BattleContenders.Count; contenderIndex++)
		{
			BattleContender contender = encounter.BattleContenders[contenderIndex];
			BattleSimulationArmy army = new BattleSimulationArmy(contender);
			this.armies.Add(army);
			bool deployed = contender.Deployment != null && contender.Deployment.DeploymentArea != null;
			deployedArea.AddRange(deployed ? contender.Deployment.DeploymentArea.GetWorldPositions() : new WorldPosition[] { contender.WorldPosition });
			if (contender.Garrison == null)
			{
				continue;
			}
			foreach (Unit unit in contender.Garrison.Units)
			{
				SimulationObject copy = unit.SimulationObject.DuplicateFlat("Battle" + unit.Name);
				BattleSimulationUnit battleUnit = new BattleSimulationUnit(copy, army, unit, world.Atlas, contender);
				this.units.Add(battleUnit);
				if (battleUnit.IsDead)
				{
					army.DeadUnits.Add(battleUnit);
					continue;
				}
				army.Units.Add(battleUnit);
				battleUnit.Spawn(BattleSimulation.GetDeploymentPosition(contender, unit.GUID));
			}
		}
		this.battleArea = new WorldArea(deployedArea).Grow(world.WorldParameters);
	}

	public IEnumerable<BattleSimulationArmy> Armies
	{
		get
		{
			return this.armies;
		}
	}

	public Random BattleSimulationRandom { get; private set; }

	public void ApplyDescriptor(SimulationDescriptor descriptor)
	{
		this.appliedDescriptors.Add(descriptor);
		for (int index = 0; index < this.units.Count; index++)
		{
			this.units[index].AddDescriptor(descriptor, false);
			this.units[index].Refresh();
		}
	}

	public bool ChangeStrategy(BattleContender contender, StaticString strategy)
	{
		BattleSimulationArmy army = this.armies.Find(match => match.Contender == contender);
		if (army == null)
		{
			return false;
		}
		army.ArmyBattleTargetingStrategy = strategy;
		this.contenderInstructions.Add(new BattleTargetingStrategyChangeInstruction(contender.GUID, strategy));
		foreach (BattleSimulationUnit unit in army.Units.Concat(army.DeadUnits))
		{
			unit.TargetingStrategyWanted = strategy;
		}
		return true;
	}

	public bool ChangeUnitStrategy(GameEntityGUID unitGUID, StaticString strategy)
	{
		BattleSimulationUnit unit = this.units.Find(match => match.UnitGUID == unitGUID);
		if (unit == null)
		{
			return false;
		}
		unit.TargetingStrategyWanted = strategy;
		return true;
	}

	/// <summary>
	/// The unit takes the intention; a living unit it names is its target from now on (each round begins on it).
	/// </summary>
	public bool ChangeUnitTargeting(GameEntityGUID unitGUID, UnitTargetingIntention intention)
	{
		BattleSimulationUnit unit = this.units.Find(match => match.UnitGUID == unitGUID);
		if (unit == null)
		{
			return false;
		}
		unit.SetTargetingIntention(intention);
		BattleSimulationUnit target = this.FindIntendedTarget(unit);
		if (target != null)
		{
			unit.SetTarget(target);
		}
		return true;
	}

	public void Dispose()
	{
		for (int index = 0; index < this.units.Count; index++)
		{
			this.units[index].Dispose();
		}
		this.units.Clear();
		this.armies.Clear();
		this.battleActionContexts.Clear();
	}

	/// <summary>
	/// Plays one round into the given report (a new one when null). When manageRoundInit is false, the round
	/// goes on from the targeting phase that began it.
	/// </summary>
	public RoundReport DoRound(RoundReport report, bool manageRoundInit)
	{
		if (report == null)
		{
			report = new RoundReport();
		}
		for (int index = 0; index < this.contenderInstructions.Count; index++)
		{
			report.ReportInstruction(this.contenderInstructions[index].ContenderGUID, this.contenderInstructions[index]);
		}
		this.contenderInstructions.Clear();
		if (manageRoundInit)
		{
			this.BeginRound();
		}
		for (int index = 0; index < this.battleActionContexts.Count; index++)
		{
			BattleSimulationUnit activator = this.battleActionContexts[index].Key;
			this.battleActionController.InstructionContainer = activator;
			this.battleActionContexts[index].Value.RoundUpdate(activator);
		}
		this.battleActionContexts.RemoveAll(pair => pair.Value.State == BattleAction.State.Finished);
		List<BattleSimulationUnit> order = this.units.Where(unit => !unit.IsDead).OrderBy(unit => unit.UnitRoundRank).ToList();
		for (int index = 0; index < order.Count; index++)
		{
			BattleSimulationUnit unit = order[index];
			report.AddUnitReport(unit);
			if (unit.IsDead)
			{
				continue;
			}
			BattleSimulationUnit target = unit.Target.Unit;
			if (target == null || target.IsDead)
			{
				target = this.FindNearestEnemy(unit);
				if (target != null)
				{
					unit.SetTarget(target);
				}
			}
			UnitActionMoveInstruction move = null;
			if (target != null && !this.IsInRange(unit, unit.Position, target))
			{
				move = this.MoveToward(unit, target);
				if (move != null)
				{
					report.ReportInstruction(unit, move, false);
				}
			}
			if (target != null && this.IsInRange(unit, unit.Position, target))
			{
				this.Attack(unit, target, report);
			}
			else if (move == null)
			{
				report.ReportInstruction(unit, new UnitActionWaitInstruction(unit.UnitGUID), false);
			}
		}
		this.EndRound(report);
		return report;
	}

	/// <summary>
	/// Begins a round and reports the targets that the units choose, before the round is played.
	/// </summary>
	public RoundReport DoTargetingPhase()
	{
		RoundReport report = new RoundReport();
		this.BeginRound();
		for (int index = 0; index < this.units.Count; index++)
		{
			BattleSimulationUnit unit = this.units[index];
			report.AddUnitReport(unit);
			for (int instructionIndex = 0; instructionIndex < unit.ReportInstructions.Count; instructionIndex++)
			{
				report.ReportInstruction(unit, unit.ReportInstructions[instructionIndex], false);
			}
			unit.ReportInstructions.Clear();
		}
		return report;
	}

	public bool ExecuteBattleActionUser(BattleContender contender, BattleActionUser battleActionUser, UnitBodyDefinition unitBodyDefinition)
	{
		BattleSimulationArmy army = this.armies.Find(match => match.Contender == contender);
		if (army == null || battleActionUser == null)
		{
			return false;
		}
		bool executed = false;
		foreach (BattleSimulationUnit unit in army.Units)
		{
			if (unitBodyDefinition != null && unit.UnitBodyDefinitionReference.Name != unitBodyDefinition.Name)
			{
				continue;
			}
			BattleSimulationTarget[] availableTargets = this.units.Select(target => new BattleSimulationTarget(target)).ToArray();
			foreach (BattleEffects battleEffects in battleActionUser.BattleEffects ?? new BattleEffects[0])
			{
				BattleSimulationTarget[] targets = BattleEffects.FilterTargets(availableTargets, battleEffects.TargetsFilter, unit, new[] { unit.Target });
				this.battleActionContexts.Add(new KeyValuePair<BattleSimulationUnit, BattleActionContext>(unit, new BattleActionContext(this.battleActionController, battleActionUser, battleEffects, unit, unit, targets, false)));
			}
			executed = true;
		}
		return executed;
	}

	public IEnumerable<ActivePeriod> GetTargetActivePeriods(BattleSimulationTarget target)
	{
		yield break;
	}

	public bool IsBattleFinished()
	{
		return this.armies.Count(army => !army.IsDefeated) < 2;
	}

	/// <summary>
	/// Ends the battle: the last report holds every unit with its remaining changes and its final health.
	/// </summary>
	public RoundReport ReleaseBattle()
	{
		RoundReport report = new RoundReport();
		for (int index = 0; index < this.units.Count; index++)
		{
			BattleSimulationUnit unit = this.units[index];
			report.AddUnitReport(unit);
			unit.SetPropertyBaseValue(SimulationProperties.Health, unit.GetPropertyValue(SimulationProperties.Health));
			for (int instructionIndex = 0; instructionIndex < unit.ReportInstructions.Count; instructionIndex++)
			{
				// The client's model reads the round's instructions; the battlefield plays those of the round's end after it.
				report.ReportInstruction(unit, unit.ReportInstructions[instructionIndex]);
				report.ReportInstruction(unit, unit.ReportInstructions[instructionIndex], true);
			}
			unit.ReportInstructions.Clear();
		}
		return report;
	}

	public void RemoveDescriptor(string descriptorName)
	{
		SimulationDescriptor descriptor = this.appliedDescriptors.Find(match => match.Name == descriptorName);
		if (descriptor == null)
		{
			return;
		}
		this.appliedDescriptors.Remove(descriptor);
		for (int index = 0; index < this.units.Count; index++)
		{
			this.units[index].RemoveDescriptor(descriptor);
			this.units[index].Refresh();
		}
	}

	public bool SetUnitBodyAsPioritary(BattleContender contender, UnitBodyDefinition unitBodyDefinition)
	{
		BattleSimulationArmy army = this.armies.Find(match => match.Contender == contender);
		if (army == null || unitBodyDefinition == null)
		{
			return false;
		}
		this.contenderInstructions.Add(new BattleReinforcementPriorityChangeInstruction(contender.GUID, unitBodyDefinition.Name));
		return true;
	}

	public void TeleportUnit(BattleSimulationUnit unit, BattleEffect_Teleport.TeleportationMode mode)
	{
		WorldPosition destination = (mode == BattleEffect_Teleport.TeleportationMode.Reinforcement && unit.Contender.Deployment != null && unit.Contender.Deployment.ReinforcementPoints != null && unit.Contender.Deployment.ReinforcementPoints.Length > 0) ? unit.Contender.Deployment.ReinforcementPoints[0] : unit.Contender.WorldPosition;
		unit.Spawn(destination);
	}

	private static WorldPosition GetDeploymentPosition(BattleContender contender, GameEntityGUID unitGUID)
	{
		if (contender.Deployment != null && contender.Deployment.UnitDeployment != null)
		{
			for (int index = 0; index < contender.Deployment.UnitDeployment.Length; index++)
			{
				if (contender.Deployment.UnitDeployment[index].UnitGUID == unitGUID)
				{
					return contender.Deployment.UnitDeployment[index].WorldPosition;
				}
			}
		}
		return contender.WorldPosition;
	}

	/// <summary>
	/// The unit's battle copy is flat (its descriptors' modifiers do not run on it), so its BattleMovement is kept here
	/// as the data computes it: BattleMaximumMovement less SpentBattleMovement (which each round begins at 0).
	/// </summary>
	private static void SpendBattleMovement(BattleSimulationUnit unit, float cost)
	{
		float spent = unit.GetPropertyValue(SimulationProperties.SpentBattleMovement) + cost;
		unit.SetPropertyBaseValue(SimulationProperties.SpentBattleMovement, spent, false);
		unit.SetPropertyBaseValue(SimulationProperties.BattleMovement, Math.Max(0f, unit.GetPropertyValue(SimulationProperties.BattleMaximumMovement) - spent));
	}

	private void Attack(BattleSimulationUnit unit, BattleSimulationUnit target, RoundReport report)
	{
		BattleUnitState_Attack attack = new BattleUnitState_Attack(unit);
		attack.Target = new BattleSimulationTarget(target);
		attack.IsMainState = true;
		unit.AddUnitState(attack);
		BattleUnitState_Defense defense = new BattleUnitState_Defense(target, unit);
		defense.StateIDToSyncWith = attack.StateID;
		target.AddUnitState(defense);
		target.AddAttacker(unit);

		float critical = unit.GetPropertyValue(SimulationProperties.Critical);
		bool isCritical = this.BattleSimulationRandom.NextDouble() <= (double)(critical / (critical + 100f));
		float strength = unit.GetPropertyValue(SimulationProperties.Attack) * (isCritical ? BattleSimulation.CriticalFactor : 1f);
		float defenseValue = target.GetPropertyValue(SimulationProperties.Defense);
		float defenseReduction = Math.Min(defenseValue, strength);
		float damage = strength - defenseReduction;
		if (defenseReduction > 0f)
		{
			target.SetPropertyBaseValue(SimulationProperties.Defense, defenseValue - defenseReduction);
		}
		if (damage > 0f)
		{
			target.SetPropertyBaseValue(SimulationProperties.Health, Math.Max(0f, target.GetPropertyValue(SimulationProperties.Health) - damage));
		}
		BattleEffectUpdateInstruction hit = new BattleEffectUpdateInstruction(unit.UnitGUID) { BattleEffectName = "BattleEffectAttack", RealizationApplicationData = "BattleEffectAttack", BattleEffectState = BattleEffect.State.InProgress, Critical = isCritical, Damage = damage, DefenseReduction = defenseReduction, TargetGUID = target.UnitGUID };
		attack.Instruction.UnitActionsInstructions.Add(new UnitActionInstruction.UnitActionInstructions(null, isCritical) { ReportInstructions = new IUnitReportInstruction[] { hit } });

		IUnitReportInstruction[] attackInstructions = attack.ReportUnitState();
		for (int index = 0; index < attackInstructions.Length; index++)
		{
			report.ReportInstruction(unit, attackInstructions[index], attack);
		}
		IUnitReportInstruction[] defenseInstructions = defense.ReportUnitState();
		for (int index = 0; index < defenseInstructions.Length; index++)
		{
			report.ReportInstruction(target, defenseInstructions[index], defense);
		}
		if (target.IsDead)
		{
			target.BattleSimulationArmy.RefreshAttachment(target);
			report.ReportInstruction(target, new UnitActionDeathInstruction(target.UnitGUID), defense);
			report.ReportInstruction(unit, new UnitActionTargetDeathInstruction(unit.UnitGUID), attack);
		}
	}

	/// <summary>
	/// From the position, the target stands within the unit's BattleRange, truncated (2.9 reaches 2 tiles).
	/// </summary>
	private bool IsInRange(BattleSimulationUnit unit, WorldPosition position, BattleSimulationUnit target)
	{
		return this.worldPositionningService.GetDistance(position, target.Position) <= (int)Math.Truncate((double)unit.GetPropertyValue(SimulationProperties.BattleRange));
	}

	/// <summary>
	/// Walks the unit toward a target out of its range, on the battle's tiles that no other living unit holds, along
	/// the path to the nearest tile in range, as far as its battle movement goes; gives the move (null if it cannot).
	/// </summary>
	private UnitActionMoveInstruction MoveToward(BattleSimulationUnit unit, BattleSimulationUnit target)
	{
		float movement = unit.GetPropertyValue(SimulationProperties.BattleMovement);
		if (movement <= 0f)
		{
			return null;
		}
		PathfindingFlags flags = PathfindingFlags.IgnoreArmies | PathfindingFlags.IgnoreCities | PathfindingFlags.IgnoreClosedBorders | PathfindingFlags.IgnoreEncounterAreas | PathfindingFlags.IgnoreFogOfWar | PathfindingFlags.IgnoreZoneOfControl | PathfindingFlags.IgnorePOI;
		WorldArea freeTiles = new WorldArea(this.battleArea.WorldPositions.Except(this.units.Where(other => other != unit && !other.IsDead).Select(other => other.Position)));
		PathfindingResult path = this.pathfindingService.FindPath(unit, unit.Position, target.Position, PathfindingManager.RequestMode.Default, new PathfindingWorldContext(freeTiles, null), flags, (start, goal, context, position, stopFlags) => this.IsInRange(unit, position, target));
		if (path == null)
		{
			return null;
		}
		WorldPosition[] steps;
		path.ComputeControlPoints(movement, out steps);
		if (steps.Length < 2)
		{
			return null;
		}
		float spent = 0f;
		for (int index = 1; index < steps.Length; index++)
		{
			spent += this.pathfindingService.GetTransitionCost(steps[index - 1], steps[index], unit, flags, null);
		}
		unit.Position = steps[steps.Length - 1];
		unit.Orientation = this.worldPositionningService.GetOrientation(unit.Position, target.Position);
		BattleSimulation.SpendBattleMovement(unit, spent);
		return new UnitActionMoveInstruction(unit.UnitGUID) { Path = steps, FinalOrientation = unit.Orientation };
	}

	private void BeginRound()
	{
		List<BattleSimulationUnit> living = this.units.Where(unit => !unit.IsDead).ToList();
		for (int index = 0; index < living.Count; index++)
		{
			living[index].OnRoundBegin();
			BattleSimulation.SpendBattleMovement(living[index], 0f);
		}

		// Initiative first; ties go to the order in which the contenders and their units were listed.
		List<BattleSimulationUnit> order = living.OrderByDescending(unit => unit.GetPropertyValue(SimulationProperties.BattleInitiative)).ToList();
		for (int index = 0; index < order.Count; index++)
		{
			order[index].UnitRoundRank = index;
			BattleSimulationUnit target = this.FindIntendedTarget(order[index]) ?? this.FindNearestEnemy(order[index]);
			if (target != null)
			{
				order[index].SetTarget(target);
			}
		}
	}

	private void EndRound(RoundReport report)
	{
		for (int index = 0; index < this.units.Count; index++)
		{
			BattleSimulationUnit unit = this.units[index];
			unit.OnRoundEnd();
			unit.BattleSimulationArmy.RefreshAttachment(unit);
			for (int instructionIndex = 0; instructionIndex < unit.ReportInstructions.Count; instructionIndex++)
			{
				// The client's model reads the round's instructions; the battlefield plays those of the round's end after it.
				report.ReportInstruction(unit, unit.ReportInstructions[instructionIndex]);
				report.ReportInstruction(unit, unit.ReportInstructions[instructionIndex], true);
			}
			unit.ReportInstructions.Clear();
		}
	}

	private BattleSimulationUnit FindIntendedTarget(BattleSimulationUnit unit)
	{
		UnitTargetingIntention intention = unit.Contender.GetTargetingIntentionByUnit(unit.UnitGUID);
		return (intention == null || !intention.TargetingOnUnit) ? null : this.units.Find(match => match.UnitGUID == intention.TargetUnitGUID && !match.IsDead);
	}

	private BattleSimulationUnit FindNearestEnemy(BattleSimulationUnit unit)
	{
		BattleSimulationUnit nearest = null;
		int nearestDistance = int.MaxValue;
		for (int index = 0; index < this.units.Count; index++)
		{
			BattleSimulationUnit other = this.units[index];
			if (other.IsDead || other.BattleSimulationArmy.Group == unit.BattleSimulationArmy.Group)
			{
				continue;
			}
			int distance = WorldPosition.GetDistance(unit.Position, other.Position, unit.WorldParameters.IsCyclicWorld, unit.WorldParameters.Columns);
			if (distance < nearestDistance)
			{
				nearest = other;
				nearestDistance = distance;
			}
		}
		return nearest;
	}
}
