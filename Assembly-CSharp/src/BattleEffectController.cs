/*
 * Holds the effect contexts attached to one target and drives them through a battle. Execute
 * creates a context, or restarts the existing non-cumulable one of the same name with the effect
 * that wins on priority. Round and death hooks forward to every context, and a finished context
 * raises an event that removes it from the list.
 */
using System;
using System.Collections.Generic;

public class BattleEffectController
{
	#region Properties

	public BattleSimulation Simulation { get; private set; }

	#endregion

	#region Fields

	private readonly BattleSimulationTarget target;
	private readonly List<BattleEffectContext> battleEffects = new List<BattleEffectContext>();

	#endregion

	#region Constructors

	public BattleEffectController(BattleSimulationTarget target, BattleSimulation battleSimulation)
	{
		this.target = target;
		this.Simulation = battleSimulation;
	}

	#endregion

	#region Methods

	public void Execute(BattleEffect battleEffect, BattleSimulationUnit initiator, BattleSimulationUnit activator, IInstructionContainer instructionContainer, BattleActionContext actionContext)
	{
		if (battleEffect == null)
		{
			throw new ArgumentNullException("battleEffect");
		}

		// Cumulable contexts never match, so each cumulable application adds its own context,
		// while a non-cumulable effect reuses the one context that has its name.
		int battleEffectContextIndex = battleEffects.FindIndex(delegate(BattleEffectContext context)
		{
			return context.IsCumulable == false && context.BattleEffectName == battleEffect.Name;
		});

		if (battleEffectContextIndex < 0)
		{
			battleEffectContextIndex = battleEffects.Count;
			// On crée un contexte d'effet, propre à la cible.
			this.battleEffects.Add(new BattleEffectContext(initiator, activator, target, battleEffect, this.Simulation, actionContext));

			activator.AddBattleEffectContext(this.battleEffects[battleEffectContextIndex]);
			// On écoute l'état du contexte du côté de la cible.
			this.battleEffects[battleEffectContextIndex].BattleEffectContextFinished += this.BattleEffectContext_Finished;

			// On l'execute (permet de déterminer si il est déjà activable ou pas).
			this.battleEffects[battleEffectContextIndex].Execute(instructionContainer);
		}
		else
		{
			BattleEffect effect = battleEffects[battleEffectContextIndex].CurrentBattleEffect;
			BattleActionContext context = battleEffects[battleEffectContextIndex].CurrentBattleActionContext;
			// A lower ConflictPriority wins and a tie goes to the incoming effect. With an
			// existing priority of 2, an incoming 1 or 2 replaces it and an incoming 3 keeps it.
			// Either way, Reset restarts the duration.
			if (battleEffect.ConflictPriority <= effect.ConflictPriority)
			{
				effect = battleEffect;
				context = actionContext;
			}
			this.battleEffects[battleEffectContextIndex].Reset(effect, instructionContainer, context);
		}
	}

	public void OnRoundStart(IInstructionContainer instructionContainer)
	{
		// The loop runs backwards because UpdateEffect can finish a context, which removes it from
		// the list mid-loop. Later entries shift down, but the entries not yet visited keep their
		// index.
		for (int i = this.battleEffects.Count - 1; i >= 0; i--)
		{
			this.battleEffects[i].OnRoundStart(instructionContainer);
			this.battleEffects[i].UpdateEffect(instructionContainer);
		}
	}

	public void OnRoundEnd(IInstructionContainer instructionContainer)
	{
		for (int i = this.battleEffects.Count - 1; i >= 0; i--)
		{
			this.battleEffects[i].OnRoundEnd(instructionContainer);
		}
	}

	public void OnUnitDeath(BattleSimulationUnit unit, IInstructionContainer instructionContainer)
	{
		for (int i = this.battleEffects.Count - 1; i >= 0; i--)
		{
			if (this.battleEffects[i].Target.Unit == unit)
			{
				this.battleEffects[i].OnRoundEnd(instructionContainer);
			}
		}
	}

	public void ReleaseBattleEffect(IInstructionContainer instructionContainer)
	{
		for (int i = this.battleEffects.Count - 1; i >= 0; i--)
		{
			BattleEffectContext context = this.battleEffects[i];
			// Release sets the state to Finished directly, so no finished event is raised and the
			// context stays in the list.
			context.ReleaseBattleEffect(instructionContainer);
		}
	}

	#endregion

	#region Events handlers

	private void BattleEffectContext_Finished(object sender, EventArgs args)
	{
		if (sender is BattleEffectContext)
		{
			BattleEffectContext context = sender as BattleEffectContext;

			this.battleEffects.Remove(context);
			context.BattleEffectContextFinished -= this.BattleEffectContext_Finished;
		}
	}

	#endregion
}
