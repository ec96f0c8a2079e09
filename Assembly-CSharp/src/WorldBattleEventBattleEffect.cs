/*
 * Plays one update of a battle effect from the context unit onto a target within a single Execute
 * call. A beginning update sends the start notification, and a finished update sends only the end
 * notification. Any other update deals the instruction's damage and defense reduction to the
 * target. The event is finished as soon as Execute has run.
 */
using UnityEngine;


using Cyrotor;
using Cyrotor.Unity.Framework;

public class WorldBattleEventBattleEffect : WorldBattleEvent<WorldBattleUnit>
{
    public WorldBattleEventBattleEffect(WorldBattleUnit context, WorldBattleUnit target, BattleEffectUpdateInstruction battleEffectUpdateInstruction, WorldBattleDirector battleDirector)
        : base(context)
    {
        BattleEffectInstruction = battleEffectUpdateInstruction;
        Target = target;
        BattleDirector = battleDirector;
        // Decided once at construction from the instruction's application method, so later changes
        // to the instruction do not alter it.
        ApplyDamageInstant = battleEffectUpdateInstruction.RealizationApplicationMethod == BattleEffect.BattleEffectRealizationApplicationMethod.Instant;
    }

    public bool ApplyDamageInstant { get; private set; }

    public BattleEffectUpdateInstruction BattleEffectInstruction { get; private set; }

    public WorldBattleUnit Target { get; private set; }

    public WorldBattleDirector BattleDirector { get; private set; }

    public override bool IsFinished
    {
        get
        {
            if (NeedExecution)
                return false;

            return true;
        }
    }

    public override void Execute()
    {
        NeedExecution = false;

        // A beginning update that is not finished also reaches the damage branch below, so that
        // update both notifies and deals damage.
        if (BattleEffectInstruction.IsBeginning)
            this.BattleDirector.NotifyBattleVisualEffectToUnitAndPawns(Context, this.Target, Alteration.Events.BattleActionStart, BattleEffectInstruction.BattleEffectName, BattleEffectInstruction);

        if (BattleEffectInstruction.BattleEffectState == BattleEffect.State.Finished)
            this.BattleDirector.NotifyBattleVisualEffectToUnitAndPawns(Context, this.Target, Alteration.Events.BattleActionEnd, BattleEffectInstruction.BattleEffectName, BattleEffectInstruction);
        else
        {
            Target.DealDamage(Context, 0, BattleEffectInstruction.Damage, BattleEffectInstruction.DefenseReduction, false, BattleEffectInstruction);
            // Instant effects also make the context unit apply its hit information right away.
            if (ApplyDamageInstant)
                Context.ApplyHitInformationGivenByApplicationMethod(BattleEffect.BattleEffectRealizationApplicationMethod.Instant);
        }
    }
}
