/// <summary>
/// Cost mode of a construction, with three values: Normal, Instant and AtEnd.
/// </summary>
public enum ConstructionCostMode
{
    Normal,
    Instant,
    AtEnd
}
