/// <summary>
/// Droppable that can allocate its reward to an empire.
/// </summary>
public interface IDroppableWithRewardAllocation
{
    void AllocateRewardTo(Empire empire, params object[] parameters);
}
