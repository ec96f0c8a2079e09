/// <summary>
/// Droppable with a constraint flag and an availability check for an empire.
/// </summary>
public interface IDroppableWithConstraint
{
    bool Constrained { get; }

    bool CheckAvailability(Empire empire, params object[] parameters);
}
