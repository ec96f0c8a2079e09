/// <summary>
/// The order in which a sorted table places its children.
/// </summary>
public enum AgeTableSortOrder
{
    LeftToRight,
    RightToLeft,
}
