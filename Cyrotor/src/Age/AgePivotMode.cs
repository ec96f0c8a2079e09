/// <summary>
/// The point an element scales about.
/// </summary>
public enum AgePivotMode
{
    TopLeft,
    Center,
}
