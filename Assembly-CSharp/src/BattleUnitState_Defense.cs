/*
 * The defence state of a unit in the server's simulation: the attacker it defends against and the strike
 * backs it answers with.
 */
using System.Collections.Generic;

/// <summary>
/// A unit defending against an attacker; reported as a <see cref="UnitActionDefendInstruction"/>.
/// </summary>
public class BattleUnitState_Defense : BattleUnitState
{
	public BattleUnitState_Defense(BattleSimulationUnit unit, BattleSimulationUnit attacker) : base(unit)
	{
		this.Attacker = attacker;
		this.StrikeBacks = new List<BattleUnitState_Defense.StrikeBack>();
	}

	public BattleSimulationUnit Attacker { get; private set; }

	public override bool IsAction
	{
		get
		{
			return true;
		}
	}

	public List<BattleUnitState_Defense.StrikeBack> StrikeBacks { get; private set; }

	public override IUnitReportInstruction[] ReportUnitState()
	{
		UnitActionDefendInstruction instruction = new UnitActionDefendInstruction(this.Unit.UnitGUID, this.Attacker.UnitGUID);
		List<UnitActionAttackInstruction> strikeBacks = new List<UnitActionAttackInstruction>();
		for (int index = 0; index < this.StrikeBacks.Count; index++)
		{
			this.StrikeBacks[index].Attack.ReportUnitState();
			strikeBacks.Add(this.StrikeBacks[index].Attack.Instruction);
		}
		instruction.StrikeBacks = strikeBacks.ToArray();
		List<IUnitReportInstruction> instructions = new List<IUnitReportInstruction>(this.AdditiveInstructions);
		instructions.Insert(0, instruction);
		return instructions.ToArray();
	}

	/// <summary>
	/// An attack that the defending unit answers with.
	/// </summary>
	public class StrikeBack
	{
		public StrikeBack(BattleUnitState_Attack attack)
		{
			this.Attack = attack;
		}

		public BattleUnitState_Attack Attack { get; private set; }
	}
}
