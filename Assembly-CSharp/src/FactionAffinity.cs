/// <summary>
/// Faction trait subtype that adds no members of its own.
/// </summary>
public class FactionAffinity : FactionTrait
{  }
