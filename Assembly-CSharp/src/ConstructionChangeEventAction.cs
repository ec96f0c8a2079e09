/// <summary>
/// Kind of construction change: cancelled, completed or started.
/// </summary>
public enum ConstructionChangeEventAction
{
    Cancelled,
    Completed,
    Started
}
