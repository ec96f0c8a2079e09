/*
 * One side of a battle inside the server's simulation: the contender it stands for, its targeting strategy
 * and its units, living and dead.
 */
using System.Collections.Generic;

using Cyrotor;

/// <summary>
/// The units of one <see cref="BattleContender"/> in a <see cref="BattleSimulation"/>.
/// </summary>
public class BattleSimulationArmy
{
	public BattleSimulationArmy(BattleContender contender)
	{
		this.Contender = contender;
		this.ArmyBattleTargetingStrategy = contender.DefaultTargetingStrategy;
		this.Units = new List<BattleSimulationUnit>();
		this.DeadUnits = new List<BattleSimulationUnit>();
	}

	public StaticString ArmyBattleTargetingStrategy { get; set; }

	public BattleContender Contender { get; private set; }

	public GameEntityGUID ContenderGUID
	{
		get
		{
			return this.Contender.GUID;
		}
	}

	public List<BattleSimulationUnit> DeadUnits { get; private set; }

	public byte Group
	{
		get
		{
			return this.Contender.Group;
		}
	}

	public bool IsDefeated
	{
		get
		{
			return this.Units.Count == 0;
		}
	}

	/// <summary>
	/// The living units; a unit that dies moves to <see cref="DeadUnits"/>, one brought back to life moves back.
	/// </summary>
	public List<BattleSimulationUnit> Units { get; private set; }

	public void RefreshAttachment(BattleSimulationUnit unit)
	{
		List<BattleSimulationUnit> from = unit.IsDead ? this.Units : this.DeadUnits;
		List<BattleSimulationUnit> to = unit.IsDead ? this.DeadUnits : this.Units;
		if (from.Remove(unit) && !to.Contains(unit))
		{
			to.Add(unit);
		}
	}
}
