/*
 * Event payload for a contender's reinforcement-priority change. It carries the unit body
 * definition reference involved and whether the change was only selected or already applied.
 * Values are fixed at construction.
 */
using System;

public class BattleReinforcementPriorityChangeEventArgs : EventArgs
{
    public enum State
    {
        Selected,
        Applied
    }

    public Contender Contender { get; private set; }

    public Cyrotor.StaticString ReinforcementPriorityUnitBodyDefinitionReference { get; private set; }

    public BattleReinforcementPriorityChangeEventArgs.State ReinforcementPriorityChangeState { get; private set; }

    public BattleReinforcementPriorityChangeEventArgs(Contender contender, Cyrotor.StaticString reinforcementPriority, BattleReinforcementPriorityChangeEventArgs.State state)
    {
        this.Contender = contender;
        this.ReinforcementPriorityUnitBodyDefinitionReference = reinforcementPriority;
        this.ReinforcementPriorityChangeState = state;
    }
}
