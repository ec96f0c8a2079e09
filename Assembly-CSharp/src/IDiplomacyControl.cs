/*
 * Diplomacy control service with a hook for the start of a server turn and setters for the
 * relation state between two empires and for a contract's state.
 */
using Cyrotor.Unity.Framework;

public interface IDiplomacyControl : IService
{
    void OnServerBeginTurn();

    void SetDiplomaticRelationStateBetweenEmpires(Empire empireA, Empire empireB, Cyrotor.StaticString diplomaticRelationStateName);

    void SetDiplomaticContractState(DiplomaticContract diplomaticContract, DiplomaticContractState destinationState);
}
