/*
 * Passes to the base reporting only those instructions that implement
 * IReportSimulationInstruction; all other instructions are silently dropped.
 */
using UnityEngine;

public class RoundReportSimulation : RoundReport
{
    public override void ReportInstruction(BattleSimulationUnit unit, IUnitReportInstruction reportInstruction, bool postRound = false)
    {
        if (reportInstruction is IReportSimulationInstruction)
        {
            base.ReportInstruction(unit, reportInstruction, postRound);
        }
    }
}
