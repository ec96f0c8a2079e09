/*
 * Event payload for a change to a contender's targeting strategy. It carries the strategy name and
 * a State telling whether the strategy was selected or applied. Values are fixed at construction.
 */
using System;

public class BattleTargetingStrategyChangeEventArgs : EventArgs
{
    public enum State
    {
        Selected,
        Applied
    }

    public Contender Contender { get; private set; }

    public Cyrotor.StaticString Strategy { get; private set; }

    public BattleTargetingStrategyChangeEventArgs.State StrategyState { get; private set; }

    public BattleTargetingStrategyChangeEventArgs(Contender contender, Cyrotor.StaticString strategy, BattleTargetingStrategyChangeEventArgs.State strategyState)
    {
        this.Contender = contender;
        this.Strategy = strategy;
        this.StrategyState = strategyState;
    }
}
