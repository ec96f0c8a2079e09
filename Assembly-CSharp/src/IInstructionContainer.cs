/// <summary>
/// Receives unit report instructions, each carrying a unit GUID and pack/unpack methods.
/// </summary>
public interface IInstructionContainer
{
    void ReportInstruction(IUnitReportInstruction instruction);
}
