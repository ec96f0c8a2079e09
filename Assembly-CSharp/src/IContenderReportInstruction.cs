/// <summary>
/// Report instruction that also names the contender it concerns by GUID.
/// </summary>
public interface IContenderReportInstruction : IReportInstruction
{
    GameEntityGUID ContenderGUID { get; }
}
