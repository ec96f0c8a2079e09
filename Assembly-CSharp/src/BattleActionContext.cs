using System;
using Cyrotor;
using Cyrotor.Diagnostics;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
[Tag("BattleSimulation")]
public class BattleActionContext
{
  private readonly BattleEffects battleEffects;
  private readonly BattleActionController controller;
  private readonly BattleSimulationUnit initiator;
  private readonly BattleSimulationUnit activator;

  public BattleActionContext(BattleActionController controller, BattleAction battleAction, BattleEffects battleEffects, BattleSimulationUnit initiator, BattleSimulationUnit activator, BattleSimulationTarget[] targets, bool critical)
  {
    if (controller == null) {
      throw new System.ArgumentNullException("controller");
    }
    if (battleAction == null) {
      throw new System.ArgumentNullException("battleAction");
    }
    if (battleEffects == null) {
      throw new System.ArgumentNullException("battleEffects");
    }
    if (targets == null) {
      throw new System.ArgumentNullException("targets");
    }
    this.ActivePeriods = new System.Collections.Generic.List<ActivePeriod>();
    this.BattleAction = battleAction;
    this.battleEffects = battleEffects;
    this.controller = controller;
    this.State = BattleAction.State.Selected;
    this.initiator = initiator;
    this.activator = activator;
    this.Targets = targets;
    this.Critical = critical;
  }
  public List<ActivePeriod> ActivePeriods { get; protected set; }
  /// <summary>
  /// EnGlish: The battle action simulated by this context.
  /// </summary>
  /// <remarks>
  /// Deutsch: Die von diesem Kontext simulierte Kampfaktion.
  /// Español: La acción de combate simulada en este contexto.
  /// Italiano: L'azione di battaglia simulata da questo contesto.
  /// Polski: Symulowana walka w ramach tego kontekstu.
  /// Português (pt-BR): A ação de batalha simulada por esse contexto.
  /// Русский: Действие в битве, смоделированное в этом контексте.
  /// Türkçe: Bu bağlamda simüle edilen savaş eylemi.
  /// </remarks>
  public BattleAction BattleAction { get; private set; }
  /// <summary>
  /// EnGlish: All the battle effects included in the simulated battle action.
  /// </summary>
  /// <remarks>
  /// Español: Todos los efectos de combate incluidos en la acción de combate simulada.
  /// Italiano: Tutti gli effetti della battaglia inclusi nell'azione di battaglia simulata.
  /// Polski: Wszystkie efekty bitewne zawarte w symulowanej akcji bitwy.
  /// Português (pt-BR): Todos os efeitos na batalha incluídos no ação de combate simulada.
  /// Русский: Все боевые эффекты включаются в симуляцию боевой задачи.
  /// Türkçe: Savaş taklidi eyleminde bulunan tüm savaş etkileri.
  /// </remarks>
  public BattleEffect[] BattleEffects { get { if (battleEffects == null) { return null; } return battleEffects.BattleEffectList; } }
  /// <summary>
  /// Español: El estado actual del tipo de acción de combate simulada.
  /// Italiano: Lo stato corrente del tipo di azioni di battaglia simulate.
  /// Polski: Aktualny stan rodzaju symulowanego działania w walce.
  /// Português (pt-BR): O estado atual do tipo de ação de batalha simulado.
  /// Русский: Современное состояние симулируемого боевого действия.
  /// Türkçe: Simülasyon saldırısı olayının güncel durumunu gösterir.
  /// 中文： 表示正在模拟的战斗动作的当前状态。
  /// </summary>
  public BattleAction.State State { get; private set; }
  /// <summary>
  /// EnGlish: if the battle action turned out to be critical.
  /// </summary>
  public bool Critical { get; private set; }
  /// <summary>
  /// EnGlish: The list of all the targets this battle action will be processed on.
  /// </summary>
  public BattleSimulationTarget[] Targets { get; private set; }
  /// <summary>
  /// EnGlish: Returns true if the specified unit is one of the targets this context stores.
  /// </summary>
  public bool ContainsTarget(BattleSimulationUnit unit)
  {
    if (this.Targets == null) {
      return false;
    }
    return System.Array.Exists(this.Targets, (BattleSimulationTarget target) => target.Unit == unit);
  }

  /// <summary>
  /// EnGlish: To be called when the saved battle action ahs finished simulation.
  /// </summary>
  public void ReleaseBattleAction(BattleActionController battleActionController)
  {
    // The controller argument is not used; this only marks the action finished, so later
    // RoundUpdate calls skip every transition and report Finished.
    this.State = BattleAction.State.Finished;
  }

  public void RoundUpdate(IInstructionContainer instructionContainer)
  {
    // Iterates backwards so RemoveAt on a finished period does not skip the next entry. Periods
    // are ticked before the state checks below, so a period that ends this round lets the state
    // advance in the same round.
    for (int i = this.ActivePeriods.Count - 1; i >= 0; i--)
    {
      this.ActivePeriods[i].OnRoundStart();
      if (this.ActivePeriods[i].IsFinished)
      {
        this.ActivePeriods.RemoveAt(i);
      }
    }

    // Reports are keyed by the activator's unit, so activator must be non-null before the first
    // round even though the constructor does not check it.
    BattleActionUpdateInstruction battleActionUpdateInstruction = new BattleActionUpdateInstruction(this.activator.UnitGUID);
    battleActionUpdateInstruction.BattleActionName = this.BattleAction.Name;

    if (this.State == BattleAction.State.Selected)
    {
      this.State = BattleAction.State.Incantation;
      battleActionUpdateInstruction.IsBeginning = true;
      if ((this.BattleAction.Periods != null))
      {
        BattlePeriod battlePeriod = (this.BattleAction.Periods == null) ? null : this.BattleAction.Periods.FirstOrDefault((BattlePeriod period) => period.Type == BattlePeriod.Incantation);
        this.AddPeriod(this, battlePeriod);
      }
    }

    // Not an else-if: a state with no period (null or zero RoundDuration) falls straight through
    // to the next phase in the same round. A Selected action with no incantation period reaches
    // InProgress and applies its effects on its first round.
    if (this.State == BattleAction.State.Incantation && !IsPeriodActive(this, BattlePeriod.Incantation))
    {
      this.State = BattleAction.State.InProgress;
      BattlePeriod battlePeriod = (this.BattleAction.Periods == null) ? null : this.BattleAction.Periods.FirstOrDefault((BattlePeriod period) => period.Type == BattlePeriod.Duration);
      // Unlike incantation and cooldown, the duration phase always gets a period; without a
      // Duration entry it lasts one round, so effects are applied at least once.
      if (battlePeriod == null)
      {
        battlePeriod = new BattlePeriod(BattlePeriod.Duration)
        {
          RoundDuration = 1
        };
      }
      this.AddPeriod(this, battlePeriod);
    }
    // A Duration period added just above has already been registered, so this check fails in the
    // round it was added and the action stays InProgress.
    if (this.State == BattleAction.State.InProgress && !IsPeriodActive(this, BattlePeriod.Duration))
    {
      this.State = BattleAction.State.Cooldown;
      if ((this.BattleAction.Periods != null))
      {
        BattlePeriod battlePeriod = (this.BattleAction.Periods == null) ? null : this.BattleAction.Periods.FirstOrDefault((BattlePeriod period) => period.Type == BattlePeriod.Cooldown);
        this.AddPeriod(this, battlePeriod);
      }
    }
    if (this.State == BattleAction.State.Cooldown && !IsPeriodActive(this, BattlePeriod.Cooldown))
    {
      this.State = BattleAction.State.Finished;
    }

    // Effects run every round the action remains InProgress, once per round of the duration, and
    // after the transitions above so they apply in the round the state is entered.
    if (this.State == BattleAction.State.InProgress)
    {
      this.ExecuteBattleEffects();
    }

    // Reset first so Selected, Finished, or a phase without an active period report zero rather
    // than stale values.
    battleActionUpdateInstruction.StateRoundDuration = 0;
    battleActionUpdateInstruction.StateRemainingRound = 0;
    ActivePeriod currentPeriod = this.GetCurrentPeriod(this);
    if (currentPeriod != null)
    {
      battleActionUpdateInstruction.StateRoundDuration = currentPeriod.Period.RoundDuration;
      battleActionUpdateInstruction.StateRemainingRound = currentPeriod.RemainingRound;
    }
    battleActionUpdateInstruction.BattleActionState = this.State;
    if (instructionContainer != null)
    {
      instructionContainer.ReportInstruction(battleActionUpdateInstruction);
    }
  }

  private void AddPeriod(BattleActionContext context, BattlePeriod period)
  {
    // A zero-round period is never stored, so IsPeriodActive reports it inactive and the matching
    // phase is skipped.
    if (period == null || period.RoundDuration == 0)
    {
      return;
    }
    // Periods start with 0 as their third argument; the countdown itself lives in
    // ActivePeriod.OnRoundStart and IsFinished.
    this.ActivePeriods.Add(new ActivePeriod(context, period, 0));
  }

  /// <summary>
  /// Returns true only when every non-null prerequisite passes for this target; a null
  /// Prerequisites array passes everyone. Throws when effects or initiator are missing rather than
  /// silently skipping targets.
  /// </summary>
  private bool CheckPrerequisites(BattleSimulationTarget target)
  {
    if (this.battleEffects == null)
    {
      throw new System.Exception("Battle action context effects are not set.");
    }
    if (this.initiator == null)
    {
      throw new System.Exception("Battle action context initiator is not set.");
    }
    if (this.battleEffects.Prerequisites == null)
    {
      return true;
    }
    // A target without a unit can only pass when there are no prerequisites to evaluate; an empty
    // array here means true.
    if (target.Unit == null)
    {
      return this.battleEffects.Prerequisites.Length == 0;
    }
    // Prerequisites are evaluated against the target's simulation object, with the initiator, its
    // own target and the critical flag exposed under these names.
    Cyrotor.Unity.Simulation.Advanced.InterpreterContext interpreterContext = new Cyrotor.Unity.Simulation.Advanced.InterpreterContext(target.Unit.SimulationObject);
    interpreterContext.Register("Initiator", this.initiator.SimulationObject);
    BattleSimulationTarget unitTarget = this.initiator.GetUnitTarget();
    // InitiatorTarget is registered only when the initiator has a unit target; prerequisites
    // referencing it otherwise see it unregistered.
    if (unitTarget.Unit != null)
    {
      interpreterContext.Register("InitiatorTarget", unitTarget.Unit.SimulationObject);
    }
    interpreterContext.Register("Critical", this.Critical);
    for (int i = 0; i < this.battleEffects.Prerequisites.Length; i++)
    {
      Cyrotor.Unity.Simulation.Advanced.Prerequisite prerequisite = this.battleEffects.Prerequisites[i];
      // Null entries are ignored rather than failing the check.
      if (prerequisite == null)
      {
        continue;
      }
      if (!prerequisite.Check(interpreterContext))
      {
        return false;
      }
    }
    return true;
  }

  private void ExecuteBattleEffects()
  {
    // Prerequisites are checked per target, so one failing target does not stop effects on the
    // others. Every effect is passed to the controller, in array order.
    for (int i = 0; i < this.Targets.Length; i++)
    {
      BattleSimulationTarget target = this.Targets[i];
      if (!this.CheckPrerequisites(target))
      {
        continue;
      }
      for (int j = 0; j < this.BattleEffects.Length; j++)
      {
        BattleEffect effect = this.BattleEffects[j];
        this.controller.ExecuteBattleEffect(this.initiator, this.activator, target, effect, this);
      }
    }
  }

  private ActivePeriod GetCurrentPeriod(BattleActionContext context)
  {
    StaticString periodType = StaticString.Empty;
    switch (this.State)
    {
      case BattleAction.State.Incantation:
        periodType = BattlePeriod.Incantation;
        break;
      case BattleAction.State.InProgress:
        periodType = BattlePeriod.Duration;
        break;
      case BattleAction.State.Cooldown:
        periodType = BattlePeriod.Cooldown;
        break;
    }
    // Selected and Finished have no associated period type, so no current period is reported for
    // them.
    if (periodType == StaticString.Empty)
    {
      return null;
    }
    // Only one period per type is expected per context; Find returns the first match.
    return this.ActivePeriods.Find((ActivePeriod activePeriod) => activePeriod.Context == context && activePeriod.Period.Type == periodType);
  }

  private bool IsPeriodActive(BattleActionContext context, StaticString periodType)
  {
    return this.ActivePeriods.Any((ActivePeriod activePeriod) => activePeriod.Context == context && activePeriod.Period.Type == periodType);
  }
}
