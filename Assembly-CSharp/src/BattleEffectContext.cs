/*
 * Holds the state of one effect applied by an activator to a target and turns each update into a
 * BattleEffectUpdateInstruction for playback. Execute or Reset starts a fresh duration period, and
 * the round hooks advance it at most once per round unless the context is frozen. UpdateEffect
 * moves the state from Enable to InProgress to Finished, applying or removing the effect and
 * raising BattleEffectContextFinished on the change to Finished. Health and defense are sampled
 * around the application so the instruction carries the change.
 */
using System;
using Cyrotor;

public class BattleEffectContext
{
	#region Properties

	public Cyrotor.StaticString BattleEffectName
	{
		get
		{
			return battleEffect.Name;
		}
	}

	public BattleActionContext CurrentBattleActionContext
	{
		get
		{
			return battleActionContext;
		}
	}

	public BattleEffect CurrentBattleEffect
	{
		get
		{
			return battleEffect;
		}
	}

	public object BattleEffectContextData { get; set; }

	public bool Critical { get; private set; }

	public BattleSimulationUnit Initiator
	{
		get
		{
			return this.initiator;
		}
	}

	public bool IsCumulable
	{
		get
		{
			return battleEffect.IsCumulable;
		}
	}

	public BattleSimulation Simulation { get; private set; }

	public BattleEffect.State State { get; private set; }

	public BattleSimulationTarget Target
	{
		get
		{
			return this.target;
		}
	}

	#endregion

	#region Fields

	private readonly BattleSimulationUnit activator;
	private readonly BattleSimulationUnit initiator;

	private readonly BattleSimulationTarget target;

	private BattleActionContext battleActionContext;
	private ActivePeriod activeDurationPeriod;
	private BattleEffect battleEffect;
	/// <summary>
	/// True while the duration must not advance. It is set at creation for contexts whose action is
	/// a BattleActionGround and cleared through SetIsFrozen.
	/// </summary>
	private bool isFrozen;
	/// <summary>
	/// Limits the period to one advance per round, even when round end, unit death and unfreezing
	/// all call UpdateActivePeriod; OnRoundStart clears it.
	/// </summary>
	private bool hasBeenUpdatedThisRound;

	#endregion

	#region Events

	public event EventHandler BattleEffectContextFinished;

	#endregion

	#region Constructors

	public BattleEffectContext(BattleSimulationUnit initiator,
					BattleSimulationUnit activator,
					BattleSimulationTarget target,
					BattleEffect battleEffect,
					BattleSimulation battleSimulation,
					BattleActionContext actionContext)
	{
		if (battleEffect == null)
		{
			throw new ArgumentNullException("battleEffect");
		}

		this.battleEffect = battleEffect;
		this.initiator = initiator;
		this.activator = activator;
		this.target = target;

		// Starts disabled; Execute moves it to Enable and the first UpdateEffect moves it to
		// InProgress.
		this.State = BattleEffect.State.Disable;
		this.Simulation = battleSimulation;
		this.battleActionContext = actionContext;

		this.Critical = actionContext.Critical;
		this.isFrozen = MustBeFrozenAtInit();
	}

	#endregion

	#region Methods

	public void Execute(IInstructionContainer instructionContainer)
	{
		BattlePeriod period = battleEffect.DurationPeriod;
		// Offset 0 starts a fresh period. The update below reports the beginning and may finish
		// the effect at once if the period is already over.
		this.activeDurationPeriod = new ActivePeriod(this, period, 0);
		this.State = BattleEffect.State.Enable;

		UpdateEffect(instructionContainer);
	}

	public void OnBattleEffectContextFinished()
	{
		if (this.BattleEffectContextFinished != null)
		{
			this.BattleEffectContextFinished(this, new EventArgs());
		}
	}

	public void OnRoundStart(IInstructionContainer instructionContainer)
	{
		this.hasBeenUpdatedThisRound = false;
	}

	public void OnRoundEnd(IInstructionContainer instructionContainer)
	{
		// Met à jour la période d'activité.
		this.UpdateActivePeriod();

		if (this.activeDurationPeriod.IsFinished)
		{
			this.UpdateEffect(instructionContainer);
		}
	}

	public void ReleaseBattleEffect(IInstructionContainer instructionContainer)
	{
		this.State = BattleEffect.State.Finished;

		this.UpdateEffect(instructionContainer);
	}

	public void Reset(BattleEffect newBattleEffect, IInstructionContainer instructionContainer, BattleActionContext newContext)
	{
		if (newBattleEffect == null)
		{
			throw new ArgumentNullException("newBattleEffect");
		}

		BattlePeriod period = newBattleEffect.DurationPeriod;
		this.activeDurationPeriod = new ActivePeriod(this, period, 0);

		// A finished context is revived as Enable so the next update reports a new beginning. An
		// in-progress one stays InProgress, so a permanent effect is removed and applied again.
		if (State == BattleEffect.State.Finished)
		{
			State = BattleEffect.State.Enable;
		}
		this.battleEffect = newBattleEffect;
		this.battleActionContext = newContext;
		this.isFrozen = MustBeFrozenAtInit();

		this.UpdateEffect(instructionContainer);
	}

	public void SetIsFrozen(bool frozen, IInstructionContainer instructionContainer)
	{
		var wasFrozen = this.isFrozen;
		this.isFrozen = frozen;

		// Only the change from frozen to unfrozen advances the period, and only once per round
		// because of the hasBeenUpdatedThisRound guard.
		if (frozen == false && wasFrozen != frozen)
		{
			// Met à jour la période d'activité.
			this.UpdateActivePeriod();

			if (this.activeDurationPeriod.IsFinished)
			{
				this.UpdateEffect(instructionContainer);
			}
		}
	}

	public void UpdateEffect(IInstructionContainer instructionContainer)
	{
		BattleEffectUpdateInstruction instruction = new BattleEffectUpdateInstruction(this.activator.UnitGUID);

		instruction.BattleEffectName = this.BattleEffectName;

		instruction.TargetGUID = this.target.Unit != null ? this.target.Unit.UnitGUID : GameEntityGUID.Zero;
		instruction.TargetWorldPosition = this.target.Position;

		instruction.RoundDuration = this.activeDurationPeriod.Period.RoundDuration;
		instruction.RemainingRound = this.activeDurationPeriod.RemainingRound;

		instruction.IsCumulable = this.IsCumulable;
		instruction.Critical = this.Critical;

		instruction.RealizationApplicationMethod = battleEffect.RealizationApplicationMethod;
		instruction.RealizationApplicationData = battleEffect.RealizationApplicationData;
		instruction.RealizationApplicationIgnoreTarget = battleEffect.RealizationApplicationIgnoreTarget;

		// A target without a unit, such as a ground position, reads 0 for both values, so Damage
		// and DefenseReduction report 0.
		var initialHealth = this.target.Unit != null ? this.target.Unit.GetCurrentPropertyValue(SimulationProperties.Health) : 0;
		var initialDefense = this.target.Unit != null ? this.target.Unit.GetCurrentPropertyValue(SimulationProperties.Defense) : 0;


		if (this.State == BattleEffect.State.Enable)
		{
			instruction.IsBeginning = true;
			this.State = BattleEffect.State.InProgress;
		}

		// Both state checks can pass in one call. A period already finished at the beginning goes
		// straight to Finished and neither applies nor removes the effect.
		if (this.State == BattleEffect.State.InProgress && this.activeDurationPeriod.IsFinished)
		{
			this.State = BattleEffect.State.Finished;
			this.OnBattleEffectContextFinished();
		}

		if (this.State == BattleEffect.State.Finished	&& instruction.IsBeginning == false
						&& battleEffect.IsPermanentEffect)
		{
			battleEffect.RemoveEffect(this);
		}
		else if (this.State == BattleEffect.State.InProgress)
		{
			// After the first update, a permanent effect is removed before ApplyEffect runs again.
			if (instruction.IsBeginning == false && battleEffect.IsPermanentEffect)
			{
				battleEffect.RemoveEffect(this);
			}

			battleEffect.ApplyEffect(this);
		}

		var finalHealth = this.target.Unit != null ? this.target.Unit.GetCurrentPropertyValue(SimulationProperties.Health) : 0;

		instruction.BattleEffectState = this.State;
		// Positive when health dropped: 100 before and 85 after gives 15, and healing gives a
		// negative value.
		instruction.Damage = initialHealth - finalHealth;


		var finalDefense = this.target.Unit != null ? this.target.Unit.GetCurrentPropertyValue(SimulationProperties.Defense) : 0;

		instruction.DefenseReduction = initialDefense - finalDefense;
		
		// With a null container the state changes and effect application still run; only the
		// report is skipped.
		if (instructionContainer != null)
		{
			instructionContainer.ReportInstruction(instruction);
		}
	}

	private bool MustBeFrozenAtInit()
	{
		// Ground actions start frozen, so their duration advances only after SetIsFrozen(false).
		return (battleActionContext != null && battleActionContext.BattleAction is BattleActionGround);
	}

	private void UpdateActivePeriod()
	{
		if (this.isFrozen || this.hasBeenUpdatedThisRound)
		{
			return;
		}

		if (this.activeDurationPeriod == null)
		{
			return;
		}

		this.activeDurationPeriod.OnRoundStart();
		this.hasBeenUpdatedThisRound = true;
	}

	#endregion
}
