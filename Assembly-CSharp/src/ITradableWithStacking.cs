/// <summary>
/// Tries to stack another stackable tradable and returns whether it did.
/// </summary>
public interface ITradableWithStacking
{
    bool TryStack(ITradableWithStacking tradable);
}
