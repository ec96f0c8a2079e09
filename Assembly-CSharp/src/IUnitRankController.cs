/// <summary>
/// Exposes a unit's current rank and its level.
/// </summary>
public interface IUnitRankController
{
    UnitRank CurrentUnitRank { get; }

    int Level { get; }
}
