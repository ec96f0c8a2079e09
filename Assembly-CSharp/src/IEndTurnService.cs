/*
 * End-turn service exposing the turn number, CanEndTurn and TryToEndTurn. It has two kinds of
 * validators with matching register and unregister calls: Func<bool> for can-execute and
 * Func<bool, bool> for end-turn. It raises events for validation, request and client state change.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IEndTurnService : IService
{
    event EventHandler EndTurnValidated;

    event EventHandler EndTurnRequested;

    event EventHandler<GameClientStateChangeEventArgs> GameClientStateChange;

    int Turn { get; }

    bool CanEndTurn();

    void RegisterCanExecuteValidator(Func<bool> canExecuteValidator);

    void RegisterValidator(Func<bool, bool> endTurnValidator);

    bool TryToEndTurn();

    void UnregisterCanExecuteValidator(Func<bool> canExecuteValidator);

    void UnregisterValidator(Func<bool, bool> endTurnValidator);
}
