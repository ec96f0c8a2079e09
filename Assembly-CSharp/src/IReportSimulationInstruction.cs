/*
 * Marks the battle report instructions that change a unit's simulation (its properties or
 * descriptors): the simulation round report keeps only these, and the encounter replays them.
 */
public interface IReportSimulationInstruction : IReportInstruction
{
}
