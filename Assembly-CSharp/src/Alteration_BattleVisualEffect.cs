using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Handle a battle visual effect from its spawning to its end.
/// </summary>
public class Alteration_BattleVisualEffect : Alteration
{
    /// <summary>
    /// Internal class to manage battle effect with a transition.
    /// </summary>
    public class ActiveBattleVisualEffectTransition
    {
    #region Methods
        public ActiveBattleVisualEffectTransition(BattleVisualEffect battleVisualEffect, WorldBattleUnit sourceBattleUnit, WorldBattleUnit targetBattleUnit, WorldBattleUnit battleEffectTarget, IUnitReportInstruction linkedInstruction)
        {
            BattleVisualEffect = battleVisualEffect;
            SourceBattleUnit = sourceBattleUnit;
            TargetBattleUnit = targetBattleUnit;
            BattleEffectTarget = battleEffectTarget;
            LinkedInstruction = linkedInstruction;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get the battle visual effect.
        /// </summary>
        public BattleVisualEffect BattleVisualEffect { get; private set; }
        /// <summary>
        /// Get the battle unit from which the transition should be launch.
        /// </summary>
        public WorldBattleUnit SourceBattleUnit { get; private set; }
        /// <summary>
        /// Get the target battle unit, which is used to detect the end of the transition.
        /// </summary>
        public WorldBattleUnit TargetBattleUnit { get; private set; }
        /// <summary>
        /// Get the battle unit on which the effect target is apply (rather than the one on which the 
        /// transition terminates).
        /// </summary>
        public WorldBattleUnit BattleEffectTarget { get; private set; }
        /// <summary>
        /// Get the linked instruction
        /// </summary>
        public IUnitReportInstruction LinkedInstruction { get; private set; }
        #endregion
    }

    #region Fields
    readonly StaticString name = new StaticString("Alteration_BattleVisualEffect");
    List<ActiveBattleVisualEffectTransition> activeBattleVisualEffectTransitions;
    #endregion

    #region Properties
    /// <summary>
    /// Get the alteration name.
    /// </summary>
    public override StaticString Name
    {
        get
        {
            return this.name;
        }
    }

    /// <summary>
    /// Get the linked world battle unit.
    /// </summary>
    public WorldBattleUnit WorldBattleUnit { get; private set; }
    #endregion

    #region Methods
    public override void OnAlterationAdded()
    {
        base.OnAlterationAdded();
        this.WorldBattleUnit = GetComponent<WorldBattleUnit>();
        this.activeBattleVisualEffectTransitions = new List<ActiveBattleVisualEffectTransition>();
    }

    public override Response HandleEvent(StaticString eventName, params object[] parameters)
    {
        if (eventName == Events.AlterationBattleVisualEffect)
        {
            // Expects the event parameters as target unit, effect and linked instruction; a slot
            // of the wrong type is left null rather than rejected, and fewer than three parameters
            // ignores the event.
            if (parameters.Length >= 3)
            {
                WorldBattleUnit target = null;
                BattleVisualEffect battleVisualEffect = null;
                IUnitReportInstruction linkedInstruction = null;
                if (parameters[0] is WorldBattleUnit)
                {
                    target = parameters[0] as WorldBattleUnit;
                }

                if (parameters[1] is BattleVisualEffect)
                {
                    battleVisualEffect = parameters[1] as BattleVisualEffect;
                }

                if (parameters[2] is IUnitReportInstruction)
                {
                    linkedInstruction = parameters[2] as IUnitReportInstruction;
                }

                this.LaunchBattleVisualEffect(this.WorldBattleUnit, target, battleVisualEffect, linkedInstruction);
            }
        }
        else if (eventName == Events.ProjectileHit)
        {
            if (parameters.Length >= 1 && parameters[0] is BattleActionData_Projectile)
            {
                BattleActionData_Projectile data = parameters[0] as BattleActionData_Projectile;

                // Walks backwards so RemoveAt does not skip the next entry; every transition
                // sharing this projectile data finishes, not only the first.
                for (int i = this.activeBattleVisualEffectTransitions.Count - 1; i >= 0; --i)
                {
                    if (this.activeBattleVisualEffectTransitions[i].BattleVisualEffect.Transition.ProjectileData == data)
                    {
                        // Finish before removing, so the hit is applied and the unit's effect lock
                        // released while the transition is still known.
                        this.OnBattleVisualEffectTransitionFinished(this.activeBattleVisualEffectTransitions[i]);
                        this.activeBattleVisualEffectTransitions.RemoveAt(i);
                    }
                }
            }
        }
        else if (eventName == Events.RoundEnd)
        {
            // Pending transitions are dropped at round end without calling the finish handler, so
            // their end events and hit information never fire.
            this.activeBattleVisualEffectTransitions.Clear();
        }

        return Response.Pass;
    }

    /// <summary>
    /// Launch a BattleVisualEffect with its given instigator and the references.
    /// </summary>
    /// <param name="instigator">The unit that launches the effect.</param>
    /// <param name="target">The target of the effect (for projectile).</param>
    /// <param name="battleVisualEffect">The battle visual effect to launch.</param>
    /// <param name="linkedInstruction">The instruction that triggers the effect</param>
    private void LaunchBattleVisualEffect(WorldBattleUnit instigator, WorldBattleUnit target, BattleVisualEffect battleVisualEffect, IUnitReportInstruction linkedInstruction)
    {
        // Defaults to the instigator; InstigatorCurrentTarget falls back to the instigator when it
        // has no current target, while EffectTarget takes the target even if it is null.
        WorldBattleUnit representativeTarget = instigator;
        // Determine target for this effect.
        if (battleVisualEffect.UnitSelection == BattleVisualEffect.UnitSelectionMethod.EffectTarget)
        {
            representativeTarget = target;
        }
        else if (battleVisualEffect.UnitSelection == BattleVisualEffect.UnitSelectionMethod.InstigatorCurrentTarget)
        {
            if (instigator.TargetCurrent != null)
            {
                representativeTarget = instigator.TargetCurrent;
            }
        }

        // Alteration events go out before the hit or transition starts, to the selected unit or to
        // each of its pawns depending on the effect's target type.
        if (battleVisualEffect.AlterationEvents != null)
        {
            for (int i = 0; i != battleVisualEffect.AlterationEvents.Length; ++i)
            {
                if (battleVisualEffect.Target == BattleVisualEffect.TargetType.Unit)
                {
                    representativeTarget.AlterationController.NotifyEvent(battleVisualEffect.AlterationEvents[i].EventName, battleVisualEffect.AlterationEvents[i].Params);
                }
                else if (battleVisualEffect.Target == BattleVisualEffect.TargetType.Pawn && representativeTarget.WorldPawns != null)
                {
                    for (int j = 0; j != representativeTarget.WorldPawns.Length; ++j)
                    {
                        WorldPawn pawn = representativeTarget.WorldPawns[j];
                        // Pawns without an alteration controller are skipped rather than failing
                        // the whole loop.
                        if (pawn.AlterationController != null)
                        {
                            pawn.AlterationController.NotifyEvent(battleVisualEffect.AlterationEvents[i].EventName, battleVisualEffect.AlterationEvents[i].Params);
                        }
                    }
                }
            }
        }

        // Without a transition the hit is applied at once and the unit is never locked by
        // StartBattleVisualEffect.
        if (battleVisualEffect.Transition == null)
        {
            // Animation has no transition, we can play the damage animation directly
            this.WorldBattleUnit.ApplyHitInformationGivenByBattleVisualEffect(battleVisualEffect.BattleVisualEffectName, target);
        }
        else
        {
            // Animation has a transition, lock the animation until the transition is over.
            this.WorldBattleUnit.StartBattleVisualEffect();

            // Create the transition handler
            ActiveBattleVisualEffectTransition newVisualEffectTransition = new ActiveBattleVisualEffectTransition(
                battleVisualEffect,
                this.GetWorldBattleUnitFromSelectionMethod(instigator, target, battleVisualEffect.Transition.SourceUnitSelection),
                this.GetWorldBattleUnitFromSelectionMethod(instigator, target, battleVisualEffect.Transition.TargetUnitSelection),
                target,
                linkedInstruction);

            // A projectile only makes sense between two different units; a missing source or a
            // source equal to the target finishes immediately so the lock is released in the same
            // call.
            if (newVisualEffectTransition.SourceBattleUnit != null && newVisualEffectTransition.SourceBattleUnit != newVisualEffectTransition.TargetBattleUnit)
            {
                // Launch the projectile, if exists.
                this.WorldBattleUnit.AlterationController.NotifyEvent(Events.LaunchProjectile, newVisualEffectTransition.SourceBattleUnit, newVisualEffectTransition.TargetBattleUnit, battleVisualEffect.Transition.ProjectileData);
                // Kept until a ProjectileHit event carries the same projectile data, or until
                // round end clears it.
                this.activeBattleVisualEffectTransitions.Add(newVisualEffectTransition);
            }
            else
            {
                // No source unit, or the source is the target: finish the transition directly.
                this.OnBattleVisualEffectTransitionFinished(newVisualEffectTransition);
            }

        }
    }

    /// <summary>
    /// Called when the transition of the given battle visual effect should finish.
    /// </summary>
    /// <param name="transition">The transition that should be finish.</param>
    private void OnBattleVisualEffectTransitionFinished(ActiveBattleVisualEffectTransition transition)
    {
        // End events go to the unit where the transition lands, while the hit information goes to
        // the effect target, which can be a different unit.
        if (transition.BattleVisualEffect.Transition.TransitionEndAlterationEvents != null)
        {
            for (int i = 0; i < transition.BattleVisualEffect.Transition.TransitionEndAlterationEvents.Length; i++)
            {
                transition.TargetBattleUnit.AlterationController.NotifyEvent(transition.BattleVisualEffect.Transition.TransitionEndAlterationEvents[i].EventName, transition.BattleVisualEffect.Transition.TransitionEndAlterationEvents[i].Params);
            }
        }

        this.WorldBattleUnit.ApplyHitInformationGivenByBattleVisualEffect(transition.BattleVisualEffect.BattleVisualEffectName, transition.BattleEffectTarget);
        this.WorldBattleUnit.EndBattleVisualEffect();
    }

    /// <summary>
    /// Returns null for any selection method other than the three listed.
    /// </summary>
    private WorldBattleUnit GetWorldBattleUnitFromSelectionMethod(WorldBattleUnit instigator, WorldBattleUnit target, BattleVisualEffect.UnitSelectionMethod selectionMethod)
    {
        WorldBattleUnit result = null;
        switch (selectionMethod)
        {
            case BattleVisualEffect.UnitSelectionMethod.Instigator:
                result = instigator;
                break;
            case BattleVisualEffect.UnitSelectionMethod.EffectTarget:
                result = target;
                break;
            case BattleVisualEffect.UnitSelectionMethod.InstigatorCurrentTarget:
                // Can be null when the instigator has no current target, which makes the caller
                // skip the projectile.
                result = instigator.TargetCurrent;
                break;
        }

        return result;
    }

    #endregion
}
