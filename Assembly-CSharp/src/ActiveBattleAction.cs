/// <summary>
/// A value copy of a battle action's name, state, beginning flag and round counters, built from an
/// update instruction.
/// </summary>
public struct ActiveBattleAction
{
    public ActiveBattleAction(BattleActionUpdateInstruction instruction)
        : this()
    {
        this.IsBeginning = instruction.IsBeginning;
        this.BattleActionName = instruction.BattleActionName;
        this.BattleActionState = instruction.BattleActionState;
        this.StateRemainingRound = instruction.StateRemainingRound;
        this.StateRoundDuration = instruction.StateRoundDuration;
    }

    public bool IsBeginning { get; set; }
    public Cyrotor.StaticString BattleActionName { get; set; }
    public BattleAction.State BattleActionState { get; set; }
    public int StateRemainingRound { get; set; }
    public int StateRoundDuration { get; set; }
}
