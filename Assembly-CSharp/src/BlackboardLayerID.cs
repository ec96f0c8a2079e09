/// <summary>
/// Layer identifiers for a blackboard: City and Empire.
/// </summary>
public enum BlackboardLayerID
{
    City,
    Empire
}
