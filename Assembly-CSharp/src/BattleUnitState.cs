/*
 * One state of a unit during a battle round in the server's simulation (an attack, a defence...): the battle
 * actions it carries and the instructions that it adds to the unit's report.
 */
using System.Collections.Generic;

/// <summary>
/// Base of the simulation's unit states: a state ID that the report carries, the state it waits for, and
/// the battle actions that the state plays.
/// </summary>
public abstract class BattleUnitState : IBattleUnitState
{
	private static int nextStateID;

	protected BattleUnitState(BattleSimulationUnit unit)
	{
		this.Unit = unit;
		this.StateID = ++BattleUnitState.nextStateID;
		this.StateIDToSyncWith = BattleSimulation.UnitStateInvalidID;
		this.AdditiveInstructions = new List<IUnitReportInstruction>();
		this.AdditivePostInstructions = new List<IUnitReportInstruction>();
		this.UnitStateBattleActions = new List<BattleUnitState.StateBattleAction>();
	}

	public List<IUnitReportInstruction> AdditiveInstructions { get; private set; }

	public List<IUnitReportInstruction> AdditivePostInstructions { get; private set; }

	public abstract bool IsAction { get; }

	public bool IsMainState { get; set; }

	public int StateID { get; private set; }

	public int StateIDToSyncWith { get; set; }

	public BattleSimulationUnit Unit { get; private set; }

	public List<BattleUnitState.StateBattleAction> UnitStateBattleActions { get; private set; }

	public abstract IUnitReportInstruction[] ReportUnitState();

	/// <summary>
	/// A battle action that a state plays, with the effects it applies and whether it was a critical.
	/// </summary>
	public class StateBattleAction
	{
		public StateBattleAction(BattleAction battleAction, BattleEffects[] battleEffects, bool executed, bool critical, BattleSimulationTarget[] targets)
		{
			this.BattleAction = battleAction;
			this.BattleEffects = battleEffects;
			this.Executed = executed;
			this.Critical = critical;
			this.Targets = targets;
		}

		public BattleAction BattleAction { get; private set; }

		public BattleEffects[] BattleEffects { get; private set; }

		public bool Critical { get; private set; }

		public bool Executed { get; set; }

		public BattleSimulationTarget[] Targets { get; set; }
	}
}
