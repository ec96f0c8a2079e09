/*
 * Contract for a unit's battle state. It carries a state ID, the ID it syncs with, main-state and
 * action flags, the simulation unit, its battle actions and two instruction lists. ReportUnitState
 * returns instructions as an array.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;

public interface IBattleUnitState
{
    List<IUnitReportInstruction> AdditiveInstructions { get; }

    List<IUnitReportInstruction> AdditivePostInstructions { get; }

    bool IsAction { get; }

    bool IsMainState { get; set; }

    int StateID { get; }

    int StateIDToSyncWith { get; }

    BattleSimulationUnit Unit { get; }

    List<BattleUnitState.StateBattleAction> UnitStateBattleActions { get; }

    IUnitReportInstruction[] ReportUnitState();
}
