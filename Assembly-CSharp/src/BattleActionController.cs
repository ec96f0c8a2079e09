/*
 * Runs the battle effects of the battle actions in the server's simulation: one BattleEffectController a
 * target (a unit or a tile), each applying the effects that reach that target and reporting them into the
 * instruction container of the round being played.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Hands each battle effect of a <see cref="BattleActionContext"/> to the effect controller of its target.
/// </summary>
public class BattleActionController
{
	private readonly Dictionary<BattleSimulationTarget, BattleEffectController> effectControllers = new Dictionary<BattleSimulationTarget, BattleEffectController>();

	public BattleActionController(BattleSimulation battleSimulation)
	{
		this.BattleSimulation = battleSimulation;
	}

	public BattleSimulation BattleSimulation { get; private set; }

	/// <summary>
	/// The container that the effects of the round being played report into.
	/// </summary>
	public IInstructionContainer InstructionContainer { get; set; }

	public void ExecuteBattleEffect(BattleSimulationUnit initiator, BattleSimulationUnit activator, BattleSimulationTarget target, BattleEffect battleEffect, BattleActionContext context)
	{
		BattleEffectController effectController;
		if (!this.effectControllers.TryGetValue(target, out effectController))
		{
			effectController = new BattleEffectController(target, this.BattleSimulation);
			this.effectControllers.Add(target, effectController);
		}
		effectController.Execute(battleEffect, initiator, activator, this.InstructionContainer, context);
	}
}
