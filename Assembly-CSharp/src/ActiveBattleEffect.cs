/*
 * Holds one battle effect's name, state, beginning flag, remaining rounds and target. These are
 * either given directly or copied from an update instruction.
 */
using Cyrotor;

public struct ActiveBattleEffect
{
    public StaticString BattleEffectName;

    public BattleEffect.State BattleEffectState;

    public bool IsBeginning;

    public int RemainingRound;

    /// <summary>
    /// The target is kept both as an entity GUID and as a world position.
    /// </summary>
    public GameEntityGUID TargetGUID;

    public WorldPosition TargetWorldPosition;

    public ActiveBattleEffect(StaticString battleEffectName, BattleEffect.State battleEffectState, bool isBeginning, int remainingRound, GameEntityGUID targetGUID, WorldPosition targetWorldPosition)
    {
        this.BattleEffectName = battleEffectName;
        this.BattleEffectState = battleEffectState;
        this.IsBeginning = isBeginning;
        this.RemainingRound = remainingRound;
        this.TargetGUID = targetGUID;
        this.TargetWorldPosition = targetWorldPosition;
    }

    /// <summary>
    /// Copies only these fields. The instruction's damage, criticality, cumulability and
    /// realization data are not kept.
    /// </summary>
    public ActiveBattleEffect(BattleEffectUpdateInstruction instruction)
    {
        this.BattleEffectName = instruction.BattleEffectName;
        this.BattleEffectState = instruction.BattleEffectState;
        this.IsBeginning = instruction.IsBeginning;
        this.RemainingRound = instruction.RemainingRound;
        this.TargetGUID = instruction.TargetGUID;
        this.TargetWorldPosition = instruction.TargetWorldPosition;
    }
}
