/// <summary>
/// Contract for switching AI debug drawing on or off.
/// </summary>
public interface IAIDrawDebugger
{
    void DrawDebug(bool activate);
}
