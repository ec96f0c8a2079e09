/*
 * Hands an attack on a target over to the unit's attack state, passing the attack instruction
 * along, and counts as finished right after that hand-off rather than when the attack plays out.
 */
using UnityEngine;


using Cyrotor.Unity.Framework;

public class WorldBattleEventAttack : WorldBattleEvent<WorldBattleUnit>
{
    double startTime;
    IWorldPositionningService worldPositionningService;

    public WorldBattleEventAttack(WorldBattleUnit context, WorldBattleUnit target, UnitActionAttackInstruction attackInstruction)
        : base(context)
    {
        Target = target;
        AttackInstruction = attackInstruction;
    }

    public UnitActionAttackInstruction AttackInstruction { get; private set; }

    public WorldBattleUnit Target { get; private set; }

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
        // Cleared before the state change is posted, so the event already reports finished when
        // PostStateChange returns.
        NeedExecution = false;

        Context.PostStateChange(typeof(WorldBattleUnitState_Attack), Target, AttackInstruction);
    }
}
