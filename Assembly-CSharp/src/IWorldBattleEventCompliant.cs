/// <summary>
/// Marks the world battle objects (units, pawns) that queue world battle events.
/// </summary>
public interface IWorldBattleEventCompliant
{
}
