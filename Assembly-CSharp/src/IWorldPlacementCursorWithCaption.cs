/// <summary>
/// Placement cursor that exposes its caption text as a read-only string.
/// </summary>
public interface IWorldPlacementCursorWithCaption
{
	string CaptionText { get; }
}
