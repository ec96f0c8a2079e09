/*
 * The attack state of a unit in the server's simulation: its target, the orientation it faces, the
 * actions it plays and the instructions it reports.
 */
using System.Collections.Generic;

/// <summary>
/// A unit attacking a target; reported as a <see cref="UnitActionAttackInstruction"/>.
/// </summary>
public class BattleUnitState_Attack : BattleUnitState
{
	public BattleUnitState_Attack(BattleSimulationUnit unit) : base(unit)
	{
		this.Instruction = new UnitActionAttackInstruction(unit.UnitGUID);
	}

	public override bool IsAction
	{
		get
		{
			return true;
		}
	}

	public UnitActionAttackInstruction Instruction { get; private set; }

	public WorldOrientation Orientation { get; set; }

	public BattleSimulationTarget Target { get; set; }

	public override IUnitReportInstruction[] ReportUnitState()
	{
		this.Instruction.TargetUnitGUID = (this.Target.Unit != null) ? this.Target.Unit.UnitGUID : GameEntityGUID.Zero;
		this.Instruction.TargetWorldPosition = this.Target.Position;
		List<IUnitReportInstruction> instructions = new List<IUnitReportInstruction>(this.AdditiveInstructions);
		instructions.Insert(0, this.Instruction);
		return instructions.ToArray();
	}
}
