/*
 * Event payload naming a contender, one of its battle actions and that action's new state. All
 * three values are set once in the constructor and are read-only afterwards.
 */
using System;

public class BattleActionStateChangeEventArgs : EventArgs
{
    public Contender Contender { get; private set; }

    public Cyrotor.StaticString BattleActionName { get; private set; }

    public BattleAction.State BattleActionState { get; private set; }

    public BattleActionStateChangeEventArgs(Contender contender, Cyrotor.StaticString battleActionName, BattleAction.State battleActionState)
    {
        this.Contender = contender;
        this.BattleActionName = battleActionName;
        this.BattleActionState = battleActionState;
    }
}
