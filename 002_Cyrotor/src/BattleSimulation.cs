/*
 * The server's battle engine for one encounter: one BattleSimulationArmy a contender and one
 * BattleSimulationUnit a unit, each on a copy of its unit's simulation object. A round lets the
 * living units act by initiative: each one attacks its target (the nearest living enemy unless it
 * keeps a living one), the attack's strength from the attacker's Attack (x1.5 on a critical, rolled
 * on Critical / (Critical + 100)) wears the target's Defense down first and the rest its Health.
 * Each round gives a RoundReport of the units' states and their net changes. A user battle action that a
 * contender plays goes through its periods (incantation, duration, cooldown) from the next round on, one
 * context a unit of the initiators' body, its effects run by the battle action controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyrotor;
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

	public BattleSimulation(World world, BattleEncounter encounter, Random random)
	{
		if (encounter == null)
		{
			throw new ArgumentNullException("encounter");
		}
		this.BattleSimulationRandom = random;
		this.battleActionController = new BattleActionController(this);
		for (int contenderIndex = 0; contenderIndex < encounter.BattleContenders.Count; contenderIndex++)
		{
			BattleContender contender = encounter.BattleContenders[contenderIndex];
			BattleSimulationArmy army = new BattleSimulationArmy(contender);
			this.armies.Add(army);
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
			if (target == null)
			{
				report.ReportInstruction(unit, new UnitActionWaitInstruction(unit.UnitGUID), false);
				continue;
			}
			this.Attack(unit, target, report);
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

	private void BeginRound()
	{
		List<BattleSimulationUnit> living = this.units.Where(unit => !unit.IsDead).ToList();
		for (int index = 0; index < living.Count; index++)
		{
			living[index].OnRoundBegin();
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
