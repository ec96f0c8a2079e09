/// <summary>
/// Report instruction tied to one unit through its GUID.
/// </summary>
public interface IUnitReportInstruction : IReportInstruction
{
    GameEntityGUID UnitGUID { get; }
}
