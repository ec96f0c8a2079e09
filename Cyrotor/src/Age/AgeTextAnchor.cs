/// <summary>
/// Where a label's text sits in its element.
/// </summary>
public enum AgeTextAnchor
{
    UpperCenter,
    MiddleCenter,
}
