/*
 * Checks victory conditions for a given turn, raises VictoryConditionRaised, and can discard the
 * conditions raised this turn.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IVictoryManagementService : IService
{
    event EventHandler<VictoryConditionRaisedEventArgs> VictoryConditionRaised;

    void CheckForVictoryConditions(int turn);

    void DiscardAllVictoryConditionsRaisedThisTurn();
}
