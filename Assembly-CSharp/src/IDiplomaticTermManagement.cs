/// <summary>
/// Contract for applying a diplomatic term's effects.
/// </summary>
public interface IDiplomaticTermManagement
{
    void ApplyEffects();
}
