/// <summary>
/// Where a tooltip is placed about its anchor.
/// </summary>
public enum AgeTooltipAnchorMode
{
    BottomStretch,
    BottomLeft,
    LeftPointed,
    Right,
    ScreenRight,
}
